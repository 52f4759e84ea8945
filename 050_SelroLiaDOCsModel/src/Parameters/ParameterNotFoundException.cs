using System;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Parameters
{
	/// <summary>
	/// Класс-исключение, указывающий на то, что не найден параметрический объект.
	/// </summary>
	[Serializable]
	public class ParameterNotFoundException : Exception
	{
		/// <summary>
		/// Конструктор для объекта справочника, не содержащего параметра
		/// </summary>
		/// <param name="name">Название параметра</param>
		/// <param name="parameterOwner">Объект, в котором не найден параметр</param>
		public ParameterNotFoundException(string name, DesktopObject parameterOwner)
			: base(GetTextError(name, parameterOwner))
		{
		}
		/// <summary>
		/// Конструктор для объекта справочника, не содержащего параметра
		/// </summary>
		/// <param name="name">Название параметра</param>
		public ParameterNotFoundException(string name)
			: this(name, null)
		{
		}
		/// <summary>
		/// Конструктор для объекта справочника, не содержащего параметра
		/// </summary>
		/// <param name="parameterInfo">Описание параметра, который не найден</param>
		public ParameterNotFoundException(ParameterInfo parameterInfo)
			: this(parameterInfo.Name, null)
		{
		}
		/// <summary>
		/// Формирует текст ошибки
		/// </summary>
		private static string GetTextError(string name, DesktopObject parameterOwner)
		{
			string errorString;
			if (parameterOwner is ReferenceObject referenceObject)
			{
				// The message names the owner's class, not the object itself.
				errorString = string.Format(Strings.Messages.ClassObjectDoesNotContainParameterError, name, referenceObject.Class);
			}
			else if (parameterOwner is ComplexHierarchyLink link)
			{
				// The link comes before the name here, the reverse of the reference-object branch;
				// the order must match this message's placeholders.
				errorString = string.Format(Strings.Messages.ComplexHierarchyLinkDoesNotContainParameterError, link, name);
			}
			else
			{
				// A null owner, as the one-argument constructors pass, or any other DesktopObject
				// type lands here, so only the parameter is named.
				errorString = string.Format(Strings.Messages.PropertyValueNotFoundError, name);
			}

			return errorString;
		}
	}
}
