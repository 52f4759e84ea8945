using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Remarks
{
	#region TextRemarkObject class
	/// <summary>
	/// Объект справочника Текстовые замечания.
	/// </summary>
	public class TextRemarkObject : RemarkReferenceObject
	{
		/// <summary>
		/// Ключи типизированных описателей олей классификации справочника Текстовые замечания.
		/// </summary>
		public abstract class TextRemarkFieldKeys : FieldKeys
		{
			/// <summary>
			/// Protected constructor: only the static keys are used.
			/// </summary>
			protected TextRemarkFieldKeys()
			{
			}

			/// <summary>
			/// Ключ типизированного описателя Текст.
			/// </summary>
			public static readonly Guid Detail = new Guid("f148575f-ae2c-4062-ae20-b080a7ed721f");
		}

		/// <summary>
		/// Ключи типизированных описателей конечных полей связей классификации справочника Текстовые замечания.
		/// </summary>
		public abstract class TextRemarkRelationKeys : RelationKeys
		{
			protected TextRemarkRelationKeys()
			{
			}

			/// <summary>
			/// Ключ типизированного описателя Прикрепленные файлы.
			/// </summary>
			public static readonly Guid Files = new Guid("2b637a6c-7141-4ae6-9c72-44baf57dafd5");
		}

		/// <summary>
		/// Created by the remarks reference for objects of the text remark class.
		/// </summary>
		internal TextRemarkObject(RemarksReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Типизированный описатель поля Текст справочника Текстовые замечания.
		/// </summary>
		public StringParameter Detail
		{
			get
			{
				// The cast assumes the field behind this key is a string parameter; any other
				// parameter type throws InvalidCastException.
				return (StringParameter)this[TextRemarkFieldKeys.Detail];
			}
		}

		/// <summary>
		/// Типизированный описатель поля Прикрепленные файлы справочника Текстовые замечания.
		/// </summary>
		public ReferenceObjectCollection Files
		{
			get
			{
				// Attached files are kept as a to-many link, not as a parameter, so they are
				// changed through AddFile and RemoveFile.
				return Links.ToMany[TextRemarkRelationKeys.Files].Objects;
			}
		}

		/// <summary>
		/// Добавляет связанный объект в поле Прикрепленные файлы справочника Текстовые замечания.
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект.</param>
		public ReferenceObject AddFile(ReferenceObject newLinkedObject)
		{
			// Returns the result of the base helper, which is the linked object.
			return AddLinkedObject(TextRemarkRelationKeys.Files, newLinkedObject);
		}

		/// <summary>
		/// Удаляет связанный объект из поля Прикрепленные файлы справочника Текстовые замечания.
		/// </summary>
		/// <param name="linkedObject">Связанный объект.</param>
		public bool RemoveFile(ReferenceObject linkedObject)
		{
			// True only if the base helper removed the link.
			return RemoveLinkedObject(TextRemarkRelationKeys.Files, linkedObject);
		}
	}
	#endregion
}
