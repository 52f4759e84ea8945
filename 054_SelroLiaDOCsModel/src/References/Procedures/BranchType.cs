using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Styles;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Представляет сведения о классе переходов процесса.
	/// </summary>
	public class BranchType : ClassObject, ISupportStyle
	{
		internal BranchType(BranchTypes owner) :
			base(owner)
		{
		}

		/// <summary>
		/// Получает дерево классов переходов процесса.
		/// </summary>
		public new BranchTypes Classes
		{
			get
			{
				return (BranchTypes)base.Classes;
			}
		}

		/// <summary>
		/// Получает значение, указывающее, что класс представляет ссылку типового процесса.
		/// </summary>
		public bool IsBranch
		{
			get
			{
				return IsInherit(BranchClasses.Branch);
			}
		}

		/// <summary>
		/// Получает значение, определяющее наличие атрибута "Стиль".
		/// </summary>
		protected bool ExistStyle
		{
			get
			{
				// Reports whether the attribute exists, whatever its value.
				return Attributes.TryGetAttribute(AttributeNames.Style, out ClassObjectAttribute attr);
			}
		}

		/// <summary>
		/// Визуализация типового процесса.
		/// </summary>
		public SchemeElementStyleObject Style
		{
			get
			{
				// Without the attribute, the style is looked up by an empty name.
				return StylesReference.FindSchemeElementStyleObject(Classes.Owner.Connection, ExistStyle ? (string)Attributes[AttributeNames.Style].Value : String.Empty);
			}
		}

		/// <summary>
		/// Получает строковое значение атрибута "Стиль".
		/// </summary>
		public string StyleAttribute
		{
			get
			{
				// Stays empty when the attribute is missing; a value that is not a string turns
				// the result into null.
				string result = String.Empty;

				Attributes.TryGetAttribute(AttributeNames.Style, out ClassObjectAttribute attribute);
				if (attribute != null)
				{
					result = attribute.Value as string;
				}

				return result;
			}
		}

		internal class AttributeNames
		{
			/// <summary>
			/// The attribute name under which the style is stored.
			/// </summary>
			public static readonly string Style = "Style";
		}
	}
}
