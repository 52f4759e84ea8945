using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о дереве классов переходов процесса.
	/// </summary>
	public class BranchTypes : SpecialClassTree<BranchType>
	{
		internal BranchTypes(ParameterGroup group) :
			base(group)
		{
		}

		/// <summary>
		/// Возвращает класс объекта "Переход" справочника "Ссылки типового процесса".
		/// </summary>
		public BranchType Branch
		{
			get
			{
				// Returns whatever Find gives when the transition class is not present in the
				// tree.
				return Find(BranchClasses.Branch);
			}
		}

		/// <summary>
		/// Создает новый класс процесса.
		/// </summary>
		/// <param name="classGuid">Глобальный уникальный идентификатор класса.</param>
		/// <returns>Класс переходов процесса.</returns>
		protected override BranchType CreateClassObject(Guid classGuid)
		{
			// The classGuid argument is ignored, so every class in this tree becomes a plain
			// BranchType.
			return new BranchType(this);
		}
	}

	/// <summary>
	/// Ключ классов переходов процесса.
	/// </summary>
	public static class BranchClasses
	{
		/// <summary>
		/// Получает GUID класса "Переход" справочника "Ссылки типового процесса".
		/// </summary>
		public static readonly Guid Branch = new Guid("0f200b3e-07f6-44d2-8c55-72209a623af8");
	}
}
