/*
 * Wraps one category record. The Name parameter is read by its GUID key through the base indexer,
 * and Class casts the object's class to CategoriesType. CategoriesReference.Find looks records up
 * by the same Name key.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Nomenclature.Categories
{
	public class CategoriesReferenceObject : SpecialReferenceObject<CategoriesReference>
	{
		#region Поля

		/// <summary>
		/// Ключи полей, используемые в объекте
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Ключ поля: Имя
			/// </summary>
			public static readonly Guid Name = new Guid("4977c24f-aa35-4094-86a0-6ea479dc2ed0");
		}
		#endregion Поля

		#region Конструкторы

		internal CategoriesReferenceObject(CategoriesReference reference) : base(reference)
		{
		}
		#endregion Конструкторы

		#region Связи

		public CategoriesType Class
		{
			get
			{
				return (CategoriesType)base.Class;
			}
		}
		#endregion Связи

		#region Свойства

		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}
		#endregion Свойства
	}
}
