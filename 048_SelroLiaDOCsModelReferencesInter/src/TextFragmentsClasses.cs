/*
 * Wraps a generic class tree for text fragments so callers get typed objects. TextFragmentsTypes
 * builds every node as a TextFragmentsType through CreateClassObject and finds the required class
 * by a fixed Guid. Each node reaches its owning tree through the typed Classes property and tests
 * membership against that same Guid.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.InteractiveLinks
{
	#region Классы

	/// <summary>
	/// Представляет объект класса "Текстовые фрагменты"
	/// </summary>
	public class TextFragmentsType : ClassObject
	{
		#region Конструкторы
		
		internal TextFragmentsType(TextFragmentsTypes owner)
			: base(owner)
		{
		}
		
		#endregion
		#region Свойства

		/// <summary>
		/// Классы объектов
		/// </summary>
		public new TextFragmentsTypes Classes
		{
			get
			{
				// Narrows the base Classes to the specialized tree, matching the constructor,
				// which only accepts a TextFragmentsTypes owner.
				return (TextFragmentsTypes)base.Classes;
			}
		}

		public bool IsTextFragments
		{
			get
			{
				// Uses IsInherit with the fixed TextFragments key, so the check does not depend on
				// any instance held by the tree.
				return IsInherit(TextFragmentsTypes.Keys.TextFragments);
			}
		}

		#endregion
	}

	#endregion

	/// <summary>
	/// Специальный класс "Текстовые фрагменты"
	/// </summary>
	public class TextFragmentsTypes : SpecialClassTree<TextFragmentsType>
	{
		/// <summary>
		/// Guid-ы дополнительных классов
		/// </summary>
		public class Keys
        {
			#region Обязательные классы
			
			/// <summary>
			/// Текстовые фрагменты
			/// </summary>
			public static readonly Guid TextFragments = new Guid("5754817d-0a73-48f5-aa34-cfdd413e787b");
		}
			
			#endregion
		#region Конструкторы
		
		internal TextFragmentsTypes(ParameterGroup group)
			: base(group)
		{
		}

		#endregion
		#region Свойства

		/// <summary>
		/// "Текстовые фрагменты"
		/// </summary>
		public TextFragmentsType TextFragments
		{
			get
			{
				// Looks the class up by its fixed Guid through the base Find; the result for a
				// missing class is whatever Find returns.
				return Find(Keys.TextFragments);
			}
		}

		#endregion
		#region Методы

		protected override TextFragmentsType CreateClassObject(Guid classGuid)
		{
			// Ignores classGuid, so every node gets the same type with this tree as its owner,
			// which keeps the Classes cast valid.
			return new TextFragmentsType(this);
		}

		#endregion
	}
}
