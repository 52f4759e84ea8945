using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class RemoveLinkedObjectActivity : ChangeLinkActivityBase
	{
		public static readonly string Name = Texts.RemoveLinkedObjectText;

		public RemoveLinkedObjectActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// For a to-one link the linked object is cleared; for lists the given
		/// object is removed.
		/// </summary>
		protected override bool ChangeLink(ReferenceObject referenceObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject)
		{
			if (linkGroup.IsLinkToOne)
			{
				var link = referenceObject.Links.ToOne[linkGroup];
				link.SetLinkedObject(null);
				// Success means the to-one link no longer points to an object after the change; a
				// cancelled change keeps the old object.
				return link.LinkedObject == null;
			}

			return referenceObject.RemoveLinkedObject(linkGroup, newLinkedObject);
		}
	}
}
