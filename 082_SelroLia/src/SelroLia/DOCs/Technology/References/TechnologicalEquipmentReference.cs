using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.TechnologicalEquipment;
using SelroLia.Technology;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Справочник "Технологическое оснащение": оборудование, оснастка и комплекты, на которые
	/// ссылаются процессы, операции и переходы.
	/// </summary>
	public class TechnologicalEquipmentReference : SpecialReference<TechnologicalEquipmentReferenceObject>
	{
		public TechnologicalEquipmentReference(ServerConnection connection)
			: base(connection, TechnologyReferences.TechnologicalEquipment)
		{ }

		private TechnologicalEquipmentReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public TechnologicalEquipmentTypes Classes
		{
			get { return (TechnologicalEquipmentTypes)base.Classes; }
		}

		/// <summary>
		/// Accessories, complete sets and equipment get their own object classes; a class of none
		/// of these kinds gets the common equipment object.
		/// </summary>
		protected override TechnologicalEquipmentReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is TechnologicalEquipmentType type))
				return null;

			if (type.IsAccessorieType)
				return new AccessorieObject(this);

			if (type.IsInherit(TechnologicalEquipmentTypes.Keys.Complete))
				return new EquipmentComplete(this);

			if (type.IsInherit(TechnologicalEquipmentTypes.Keys.Equipment))
				return new EquipmentObject(this);

			return new TechnologicalEquipmentReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<TechnologicalEquipmentReference, TechnologicalEquipmentTypes>
		{
			public override TechnologicalEquipmentReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalEquipmentReference(masterGroup);
			}

			public override TechnologicalEquipmentTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologicalEquipmentTypes(masterGroup);
			}
		}
	}
}
