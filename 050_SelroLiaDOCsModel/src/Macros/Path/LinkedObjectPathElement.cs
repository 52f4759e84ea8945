/*
 * Path step that goes from a nomenclature object to the object linked to it; it serializes as the
 * bare "LinkedObject" key with no arguments.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using System;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public sealed class LinkedObjectPathElement : PathElement
	{
		public LinkedObjectPathElement()
		{
			this.Name = Texts.LinkedObject;
		}

		public override DefaultSupportedType DefaultType => DefaultSupportedType.ReferenceObject;

		protected override string Serialize() => _key;

		protected override string GetDisplayName() => Name;
		public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

		const string _key = "LinkedObject";

		/// <summary>
		/// The parts are ignored; the name always comes from the resource text.
		/// </summary>
		static LinkedObjectPathElement Parse(string[] parts)
		{
			return new LinkedObjectPathElement();
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			if (!context.ParentValue.IsObject)
				return ObjectValue.Null;

			// A parent that is not a nomenclature object, or that has no linked object, gives
			// ObjectValue.Null.
			ReferenceObject linkedObject = ((context.ParentValue as ReferenceObjectValue)?.Object as NomenclatureObject)?.LinkedObject;

			return linkedObject != null ? new ReferenceObjectValue(linkedObject) : ObjectValue.Null;
		}
		public override bool IsEqual(PathElement pathElement)
		{
			// The step carries no data, so any two instances are equal.
			return pathElement is LinkedObjectPathElement;
		}
	}
}
