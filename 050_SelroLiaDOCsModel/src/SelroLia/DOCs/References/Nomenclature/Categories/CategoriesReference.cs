/*
 * Gives access to the product categories reference, whose ID comes from
 * SystemParameterGroups.ProductCategories. It can be opened directly over a server connection, or
 * built from a master parameter group through the nested Factory. Lookups by name go through the
 * generic FindOne and FindOneAsync helpers and pass the Name parameter resolved from the
 * reference's own parameter group. Objects are created only for CategoriesType classes.
 */
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Nomenclature.Categories
{
	public class CategoriesReference : SpecialReference<CategoriesReferenceObject>
	{
        /// <summary>
        /// Уникальный идентификатор справочника
        /// </summary>
        public static readonly System.Guid ReferenceId = SystemParameterGroups.ProductCategories;
		
        #region Методы

        /// <summary>
        /// Найти объект данного справочника используя его имя
        /// </summary>
        /// <param name="name">Имя</param>
        /// <returns></returns>
        public sealed override CategoriesReferenceObject Find(string name)
		{
			// Resolves the Name field's parameter from this reference's group by its key, then
			// matches the given name against it; the override is sealed, so derived classes keep
			// this name-based lookup.
			return FindOne(ParameterGroup.Parameters.Find(CategoriesReferenceObject.FieldKeys.Name), name);
		}
        /// <summary>
        /// Найти объект данного справочника используя его имя
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="token">Токен для отмены операции</param>
        /// <returns></returns>
        public override ValueTask<CategoriesReferenceObject> FindAsync(string name, CancellationToken token = default(CancellationToken))
		{
			// Asynchronous counterpart of Find, using the same Name parameter and passing the
			// token through to FindOneAsync.
			return FindOneAsync(ParameterGroup.Parameters.Find(CategoriesReferenceObject.FieldKeys.Name), name, token);
		}
		#endregion Методы
		#region Конструкторы

		/// <summary>
		/// Public entry point that binds the reference to the connection under ReferenceId; the
		/// private constructor below is used only by the Factory.
		/// </summary>
		public CategoriesReference(ServerConnection connection) : base(connection, CategoriesReference.ReferenceId)
		{
		}
		private CategoriesReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}
		#endregion Конструкторы

		#region Связи

		public CategoriesTypes Classes
		{
			get
			{
				return (CategoriesTypes)base.Classes;
			}
		}
		#endregion Связи

		#region Перегрузка

		/// <summary>
		/// Returns null for classes outside the categories tree.
		/// </summary>
		protected override CategoriesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			CategoriesType classifierCategoryType = classObject as CategoriesType;
			if (classifierCategoryType == null)
				return null;
			return new CategoriesReferenceObject(this);
		}
		#endregion Перегрузка

		#region Фабрика

		public class Factory : SpecialReferenceFactory<CategoriesReference, CategoriesTypes>
		{
			internal Factory()
			{
			}

			public override CategoriesReference CreateReference(ParameterGroup masterGroup)
			{
				return new CategoriesReference(masterGroup);
			}

			public override CategoriesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new CategoriesTypes(masterGroup);
			}
		}
		#endregion Фабрика
	}
}
