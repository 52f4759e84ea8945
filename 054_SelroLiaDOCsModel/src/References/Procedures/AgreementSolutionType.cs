using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о классе решений для объектов-рассылок.
	/// </summary>
	public class AgreementSolutionType : ClassObject
	{
		/// <summary>
		/// The class GUID is ignored; every class in this tree is built as the same type.
		/// </summary>
		internal AgreementSolutionType(AgreementSolutionTypes owner) :
			base(owner)
		{
		}

		/// <summary>
		/// Получает дерево классов решений рассылок.
		/// </summary>
		public new AgreementSolutionTypes Classes
		{
			get
			{
				return (AgreementSolutionTypes)base.Classes;
			}
		}

		/// <summary>
		/// Получает значение, указывающее, что класс представляет ссылку решение рассылки.
		/// </summary>
		public bool IsAgreementSolutionReferenceObject
		{
			get
			{
				// True also for classes derived from the outcome class, not only for the class
				// itself.
				return IsInherit(AgreementSolutionTypes.Keys.AgreementSolutionReferenceObject);
			}
		}
	}
}
