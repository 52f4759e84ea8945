/*
 * Path step that works the opposite way to LinkedObjectPathElement: from any reference object it
 * finds the nomenclature object linked to it. It serializes as the bare "NomenclatureObject" key.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources.Strings;
using System;

namespace SelroLia.DOCs.Model.Macros.Path
{
	public sealed class NomenclatureObjectPathElement : PathElement
	{
		public NomenclatureObjectPathElement()
		{
			this.Name = Texts.NomenclatureObject;
		}

		public override DefaultSupportedType DefaultType => DefaultSupportedType.ReferenceObject;

		protected override string Serialize()
		{
			return _key;
		}

		protected override string GetDisplayName() => Name;
		public static readonly RegisterPathType PathType = new RegisterPathType(_key, Parse);

		const string _key = "NomenclatureObject";
		/// <summary>
		/// Ignores the parts; the name always comes from the resource text.
		/// </summary>
		static NomenclatureObjectPathElement Parse(string[] parts)
		{
			return new NomenclatureObjectPathElement();
		}

		public override ObjectValue GetValue(StructurePathContext context)
		{
			if (!context.ParentValue.IsObject)
				return ObjectValue.Null;

			ReferenceObject linkedObject = (context.ParentValue as ReferenceObjectValue)?.Object;
			// Searches the nomenclature reference obtained from the parent object's own reference,
			// matching by linked object; no match gives ObjectValue.Null.
			NomenclatureObject nomenclatureObject = linkedObject?.Reference.GetNomenclatureReference().FindByLinkedObject(linkedObject);

			return nomenclatureObject != null ? new ReferenceObjectValue(nomenclatureObject) : ObjectValue.Null;

		}
		public override bool IsEqual(PathElement pathElement)
		{
			// The step carries no Guid or flags, so any two instances are equal.
			return pathElement is NomenclatureObjectPathElement;
		}
	}
}
