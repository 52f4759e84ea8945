using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о дереве классов решений.
	/// </summary>
	public class AgreementSolutionTypes : SpecialClassTree<AgreementSolutionType>
	{
		/// <summary>
		/// The tree is built over the parameter group of the outcome reference.
		/// </summary>
		internal AgreementSolutionTypes(ParameterGroup group) :
			base(group)
		{
		}

		/// <summary>
		/// Возвращает класс объекта ссылки "Решение".
		/// </summary>
		public AgreementSolutionType AgreementSolutionReferenceObject
		{
			get
			{
				// Returns whatever Find gives when the outcome class is not present in the tree.
				return Find(Keys.AgreementSolutionReferenceObject);
			}
		}

		/// <summary>
		/// Создает новый класс решений рассылки.
		/// </summary>
		/// <param name="classGuid">Глобальный уникальный идентификатор класса.</param>
		/// <returns>Класс решений рассылки.</returns>
		protected override AgreementSolutionType CreateClassObject(Guid classGuid)
		{
			// The classGuid argument is ignored, so every class in this tree becomes a plain
			// AgreementSolutionType.
			return new AgreementSolutionType(this);
		}

		/// <summary>
		/// Ключ классов решения рассылок.
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Получает GUID класса ссылки "Решение".
			/// </summary>
			public static readonly Guid AgreementSolutionReferenceObject = new Guid("08508f83-6509-40d8-be2d-3d8ecb319329");
		}
	}
}
