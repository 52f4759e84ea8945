/*
 * Exposes the signature types defined for a reference to macro code. SignatureTypeAccessor wraps
 * one SignatureType with its MacroContext and registers itself on construction. It offers id,
 * guid, name and description under English and Russian names, and the Russian ones forward to the
 * English. SignatureTypeAccessorList<T> reads the owner's reference description on each query and
 * creates new accessors through the subclass's CreateAccessor. Insert, RemoveAt, Add, Clear and
 * the index setter throw NotSupportedException, while Remove just returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.Signatures;
using System.Collections.ObjectModel;
using System.Linq;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Concrete wrapper for one signature type, which SignatureTypeObj and ТипПодписи are created
	/// as by their CreateInstance factories.
	/// </summary>
	public class SignatureTypeAccessor : MarshalByRefObject, IProxyValue
	{
		internal delegate T CreateInstanceDelegate<T>(SignatureType signature, MacroContext context)
			where T : SignatureTypeAccessor;

		protected internal MacroContext Context { get; private set; }

		internal SignatureType SignatureType { get; private set; }

		internal SignatureTypeAccessor(SignatureType signatureType, MacroContext сontext)
		{
			SignatureType = signatureType;
			Context = сontext;

			// The context learns of each accessor at construction, including those the list
			// rebuilds on every read.
			Context.Register(this);
		}

		/// <summary>
		/// A null lease keeps the remoted accessor alive for as long as macro code holds its proxy.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		public override string ToString()
		{
			// Returns an empty string when no signature type is wrapped.
			return SignatureType?.Name ?? string.Empty;
		}
		#region Кастинг
		/// <summary>
		/// A null accessor maps to a null signature type.
		/// </summary>
		public static explicit operator SignatureType(SignatureTypeAccessor accessor)
		{
			return accessor?.SignatureType;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Идентификатор
		/// </summary>
		[Info(Language.EN)]
		public int Id
		{
			get { return SignatureType.Id; }
		}

		/// <summary>
		/// Уникальный идентификатор
		/// </summary>
		[Info(Language.EN)]
		public Guid Guid
		{
			get { return SignatureType.Guid; }
		}


		/// <summary>
		/// Наименование
		/// </summary>
		[Info(Language.EN)]
		public string Name
		{
			get { return SignatureType.Name; }
		}

		/// <summary>
		/// Описание
		/// </summary>
		[Info(Language.EN)]
		public string Description
		{
			get { return SignatureType.Description; }
		}
		#endregion

		#region Русский интерфейс

		#region Свойства
		/// <summary>
		/// Идентификатор
		/// </summary>
		[Info(Language.RU, Key = "Id")]
		public int Идентификатор
		{
			get { return Id; }
		}

		/// <summary>
		/// Уникальный идентификатор
		/// </summary>
		[Info(Language.RU, "Уникальный идентификатор", Key = "Guid")]
		public Guid УникальныйИдентификатор
		{
			get { return Guid; }
		}

		/// <summary>
		/// Наименование
		/// </summary>
		[Info(Language.RU, Key = "Name")]
		public string Наименование
		{
			get { return Name; }
		}

		/// <summary>
		/// Описание
		/// </summary>
		[Info(Language.RU, Key = "Description")]
		public string Описание
		{
			get { return Description; }
		}

		#endregion
		#endregion

		/// <summary>
		/// Returns the wrapped SignatureType to code that unwraps proxy values.
		/// </summary>
		object IProxyValue.GetRealValue()
		{
			return SignatureType;
		}
	}

	/// <summary>
	/// List view over the signature types that the owning reference's description defines.
	/// </summary>
	public abstract class SignatureTypeAccessorList<T> : MarshalByRefObject, IList<T>
		where T : SignatureTypeAccessor
	{
		internal SignatureTypeAccessorList(ReferenceAccessor owner)
		{
			Owner = owner;

			owner.Context.Register(this);
		}

		protected abstract T CreateAccessor(SignatureType signature, MacroContext context);

		/// <summary>
		/// Set once in the constructor and never reassigned.
		/// </summary>
		internal ReferenceAccessor Owner { get; }

		internal ReadOnlyCollection<T> SignatureTypes
		{
			get
			{
				// Rebuilt on every access from the reference description, with one new accessor
				// per signature type in the description's order.
				return Owner.ReferenceInfo.Description.SignatureTypes.Select(s => CreateAccessor(s, Owner.Context)).ToList().AsReadOnly();
			}
		}

		/// <summary>
		/// Доступ к типу подписи по наименованию
		/// </summary>
		/// <param name="signatureTypeName">Наименование типа подписи</param>
		/// <returns>Объект</returns>
		public T this[string signatureTypeName]
		{
			get
			{
				// Takes the first type whose Name equals the argument by ordinal, case-sensitive
				// string equality; null when none matches.
				return SignatureTypes.FirstOrDefault(s => s.Name == signatureTypeName);
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public int IndexOf(T item)
		{ 
			// A null item returns -1 without reading the owner; otherwise the wrapped type is
			// looked up in the description's list.
			return item == null ? -1 : Owner.ReferenceInfo.Description.SignatureTypes.IndexOf(item.SignatureType);
		}

		/// <summary>
		/// Editing is not supported because the list mirrors the reference description.
		/// </summary>
		public void Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public T this[int index]
		{
			get
			{
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the
				// read-only collection.
				return SignatureTypes[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public void Add(T item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(T item)
		{
			// Contains and IndexOf compare the wrapped signature types, so items from an earlier
			// read are still found.
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			// Copies a freshly built set of accessors; ReadOnlyCollection.CopyTo throws if the
			// array lacks room from arrayIndex on.
			SignatureTypes.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return SignatureTypes.Count;
			}
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Unlike the other mutators, Remove does not throw and only reports that nothing was
		/// removed.
		/// </summary>
		public bool Remove(T item)
		{
			return false;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return SignatureTypes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Список типов подписей
	/// </summary>
	[TypeInfo(Language.EN, "SignatureTypeList")]
	public class SignatureTypeObjList : SignatureTypeAccessorList<SignatureTypeObj>
	{
		internal SignatureTypeObjList(ReferenceAccessor owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Creates the English-interface wrapper for each signature type.
		/// </summary>
		protected override SignatureTypeObj CreateAccessor(SignatureType signatureType, MacroContext context)
		{
			return SignatureTypeObj.CreateInstance(signatureType, context);
		}
	}

	/// <summary>
	/// Список типов подписей
	/// </summary>
	[TypeInfo(Language.RU, "Типы подписей", Key = "SignatureTypeObjList")]
	public class ТипыПодписей : SignatureTypeAccessorList<ТипПодписи>
	{
		internal ТипыПодписей(ReferenceAccessor owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Creates the Russian-interface wrapper for each signature type.
		/// </summary>
		protected override ТипПодписи CreateAccessor(SignatureType signatureType, MacroContext context)
		{
			return ТипПодписи.CreateInstance(signatureType, context);
		}
	}
}
