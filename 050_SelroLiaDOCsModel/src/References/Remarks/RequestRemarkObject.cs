using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Remarks
{
	#region RequestRemarkObject class
	/// <summary>
	/// Объект справочника Замечания из задачи.
	/// </summary>
	public class RequestRemarkObject : RemarkReferenceObject
	{
		/// <summary>
		/// Ключи типизированных описателей олей классификации справочника Замечания из задачи.
		/// </summary>
		public abstract class RequestRemarkRelationKeys : RelationKeys
		{
			/// <summary>
			/// Protected constructor: the class only groups static keys and is not meant to be
			/// created.
			/// </summary>
			protected RequestRemarkRelationKeys()
			{
			}

			/// <summary>
			/// Ключ типизированного описателя Выполнившие.
			/// </summary>
			public static readonly Guid Performers = new Guid("2058c7a1-0782-4025-910a-4895cd3aa987");
		}

		/// <summary>
		/// Created by the remarks reference when it materialises an object of the request remark
		/// class.
		/// </summary>
		internal RequestRemarkObject(RemarksReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Типизированный описатель поля Выполнившие справочника Замечания из задачи.
		/// </summary>
		public ReferenceObjectCollection Performers
		{
			get
			{
				// Reads the to-many link through the key; each call returns the link's live object
				// collection.
				return Links.ToMany[RequestRemarkRelationKeys.Performers].Objects;
			}
		}

		/// <summary>
		/// Добавляет связанный объект в поле Выполнившие справочника Замечания из задачи.
		/// </summary>
		/// <param name="newLinkedObject">Связанный объект.</param>
		public ReferenceObject AddPerformer(ReferenceObject newLinkedObject)
		{
			// Goes through the shared base helper so that the link is changed in the same way as
			// for the other remark kinds.
			return AddLinkedObject(RequestRemarkRelationKeys.Performers, newLinkedObject);
		}

		/// <summary>
		/// Удаляет связанный объект из поля Выполнившие справочника Замечания из задачи.
		/// </summary>
		/// <param name="linkedObject">Связанный объект.</param>
		public bool RemovePerformer(ReferenceObject linkedObject)
		{
			// The returned flag comes from the base helper and reports whether the object was
			// unlinked.
			return RemoveLinkedObject(RequestRemarkRelationKeys.Performers, linkedObject);
		}
	}
	#endregion
}
