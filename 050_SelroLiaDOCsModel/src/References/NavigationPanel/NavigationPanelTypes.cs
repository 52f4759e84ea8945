using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	/// <summary>
	/// Дерево типов классов ссылки "Типы навигационных панелей".
	/// </summary>
	public class NavigationPanelTypes : SpecialClassTree<NavigationPanelType>
	{
		/// <summary>
		/// Class-type keys that the properties below pass to Find; they identify the stored class
		/// types, so changing a value breaks the lookup of existing records.
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Ключ типа класса объекта "Папка".
			/// </summary>
			public static readonly Guid Folder = new Guid("5feec993-ec05-4010-9cc3-6493801deeb6");
			/// <summary>
			/// Ключ типа класса объекта "Группа".
			/// </summary>
			public static readonly Guid Group = new Guid("01d3a18e-b5ff-4573-a9f0-4369000262ef");
			/// <summary>
			/// Ключ типа класса объекта "Ярлык".
			/// </summary>
			public static readonly Guid Shortcut = new Guid("e81b71dc-1585-4db5-876c-576b1d395ebe");
		}

		/// <summary>
		/// Создаёт объект дерева типов классов ссылки "Типы навигационных панелей".
		/// </summary>
		/// <param name="group">Группа параметров, для которых загружается дерево типов классов.</param>
		internal NavigationPanelTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Тип класса "Группа".
		/// </summary>
		public NavigationPanelType Group
		{
			get
			{
				// Find looks the type up by key in the loaded tree; what it returns when the key
				// is absent depends on the base tree.
				return Find(Keys.Group);
			}
		}

		/// <summary>
		/// Тип класса "Папка".
		/// </summary>
		public NavigationPanelType Folder
		{
			get
			{
				return Find(Keys.Folder);
			}
		}

		/// <summary>
		/// Тип класса "Ярлык".
		/// </summary>
		public NavigationPanelType Shortcut
		{
			get
			{
				return Find(Keys.Shortcut);
			}
		}

		/// <summary>
		/// Every class in this tree becomes a NavigationPanelType whatever its guid, so subtypes
		/// are told apart only by key, not by CLR type.
		/// </summary>
		protected override NavigationPanelType CreateClassObject(Guid classGuid)
		{
			return new NavigationPanelType(this);
		}
	}
}
