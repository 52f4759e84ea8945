/*
 * Option-records reference that is built only through its nested Factory, which creates the
 * reference and its OptionRecordsTypes class tree from one master parameter group. Objects are
 * created only for OptionRecordsType classes, and any other class yields null.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Nomenclature.OptionRecords
{
	public class OptionRecordsReference : SpecialReference<OptionRecordsReferenceObject>
	{
		private OptionRecordsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public OptionRecordsTypes Classes
		{
			get
			{
				return (OptionRecordsTypes)base.Classes;
			}
		}

		protected override OptionRecordsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			OptionRecordsType optionApplicabilityType = classObject as OptionRecordsType;
			if (optionApplicabilityType == null)
				return null;
			return new OptionRecordsReferenceObject(this);
		}

		#region Фабрика

		public class Factory : SpecialReferenceFactory<OptionRecordsReference, OptionRecordsTypes>
		{
			internal Factory()
			{
			}

			public override OptionRecordsReference CreateReference(ParameterGroup masterGroup)
			{
				return new OptionRecordsReference(masterGroup);
			}

			public override OptionRecordsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new OptionRecordsTypes(masterGroup);
			}
		}

		#endregion Фабрика
	}
}
