using System;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	/// <summary>
	/// Объект справочника "Навигационная панель" (папка, группа или ярлык).
	/// </summary>
	public class NavigationPanelReferenceObject : SpecialReferenceObject<NavigationPanelReference>
	{
		/// <summary>
		/// Ключи параметров навигационной панели.
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Ключ параметра "Данные" (описание ярлыка).
			/// </summary>
			public static readonly Guid Data = new Guid("39429ef3-57d9-4383-b576-cfb5406473ec");

			/// <summary>
			/// Имя поля параметра "Наименование".
			/// </summary>
			public const string NameField = "Name";
		}

		internal NavigationPanelReferenceObject(NavigationPanelReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Параметр "Наименование".
		/// </summary>
		public StringParameter NameParameter => (StringParameter)this[Reference.ParameterGroup[FieldKeys.NameField]];

		/// <summary>
		/// Параметр "Данные".
		/// </summary>
		public StringParameter DataParameter => (StringParameter)this[FieldKeys.Data];

		/// <summary>
		/// Данные объекта (описание ярлыка).
		/// </summary>
		public string Data
		{
			get => DataParameter.Value;
			set => DataParameter.Value = value;
		}
	}
}
