/*
 * Wraps a document's signatures for macro code. Each SignatureAccessor holds one Signature and the
 * MacroContext it registers itself with on construction. It exposes the signature's fields under
 * paired English and Russian members, and each Russian member forwards to its English counterpart.
 * SignatureAccessorList<T> reads the owner object's signatures on every query and builds fresh
 * accessors through the subclass's CreateAccessor, so indexing, counting and enumeration follow
 * the current signatures. SignatureObjList and Подписи differ only in which accessor type they
 * create.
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
	/// Base for signature wrappers: concrete types such as SignatureObj and Подпись are built by
	/// their static CreateInstance, which the lists call per signature.
	/// </summary>
	public abstract class SignatureAccessor : MarshalByRefObject, IProxyValue
	{
		internal delegate T CreateInstanceDelegate<T>(Signature signature, MacroContext context)
			where T : SignatureAccessor;

		protected internal MacroContext Context { get; private set; }

		internal Signature Signature { get; private set; }

		internal SignatureAccessor(Signature signature, MacroContext сontext)
		{
			Signature = signature;
			Context = сontext;

			// Every accessor registers with its context as soon as it exists, including each one a
			// list creates on every read.
			Context.Register(this);
		}

		/// <summary>
		/// Returns null when the signature has no user object; otherwise wraps the user object with
		/// the given factory, passing null as its third argument, so User and Пользователь differ
		/// only in wrapper type.
		/// </summary>
		private T GetUser<T>(ObjectAccessor.CreateInstanceDelegate<T> objectCreator)
			where T : ObjectAccessor
		{
			if (Signature.UserObject != null)
			{
				return objectCreator(Signature.UserObject, Context, null);
			}

			return null;
		}

		/// <summary>
		/// Returning null gives the remoted object an unlimited lease, so it is not reclaimed while
		/// macro code holds a proxy to it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// The null-conditional chain keeps this working after a successful Delete has cleared
		/// Signature, returning an empty string then.
		/// </summary>
		public override string ToString()
		{
			return Signature?.SignatureObjectType?.Name ?? string.Empty;
		}

		#region Кастинг
		/// <summary>
		/// A null accessor casts to a null signature, and so does one whose signature was cleared
		/// by Delete.
		/// </summary>
		public static explicit operator Signature(SignatureAccessor accessor)
		{
			return accessor?.Signature;
		}
		#endregion

		#region Свойства
		/// <summary>
		/// Тип подписи
		/// </summary>
		[Info(Language.EN, "Signature Type")]
		public string SignatureType
		{
			get
			{
				return Signature.SignatureObjectType.Name;
			}
		}

		/// <summary>
		/// Пользователь
		/// </summary>
		[Info(Language.EN)]
		public RefObj User
		{
			get
			{
				return GetUser<RefObj>(RefObj.CreateInstance);
			}
		}

		/// <summary>
		/// Дата подписи
		/// </summary>
		[Info(Language.EN, "Signature Date")]
		public DateTime? SignatureDate
		{
			get
			{
				return Signature.SignatureDate;
			}
		}

		/// <summary>
		/// Является актуальной
		/// </summary>
		[Info(Language.EN, "Is actual")]
		public bool IsActual
		{
			get { return Signature.Actual; }
		}

		/// <summary>
		/// Установлена
		/// </summary>
		[Info(Language.EN, "Is Set")]
		public bool IsSet
		{
			get
			{
				// Only the UserLocked state counts as set; any other state reports false.
				return Signature.State == SignatureState.UserLocked;
			}
		}

		/// <summary>
		/// Резолюция
		/// </summary>
		[Info(Language.EN)]
		public string Resolution
		{
			get
			{
				return Signature.Resolution;
			}
		}

		/// <summary>
		/// Установлена цифровая подпись
		/// </summary>
		[Info(Language.EN, "Has digital signature")]
		public bool HasDigitalSignature
		{
			get
			{
				return Signature.HasDigitalSignature;
			}
		}
		#endregion

		#region Методы
		/// <summary>
		/// Удалить
		/// </summary>
		/// <returns>True, если удаление прошло успешно</returns>
		[Info(Language.EN)]
		public bool Delete()
		{
			// On success the accessor drops its reference to the signature; on failure it keeps it
			// and returns false.
			var result = Signature.Delete();

			if (result)
				Signature = null;

			return result;
		}
		#endregion

		#region Русский интерфейс

		#region Свойства
		/// <summary>
		/// Тип подписи
		/// </summary>
		[Info(Language.RU, "Тип подписи", Key = "SignatureType")]
		public string ТипПодписи
		{
			get { return SignatureType; }
		}

		/// <summary>
		/// Пользователь
		/// </summary>
		[Info(Language.RU, Key = "User")]
		public Объект Пользователь
		{
			get
			{
				return GetUser<Объект>(Объект.CreateInstance);
			}
		}

		/// <summary>
		/// Дата подписи
		/// </summary>
		[Info(Language.RU, "Дата подписи", Key = "SignatureDate")]
		public DateTime? ДатаПодписи
		{
			get { return SignatureDate; }
		}

		/// <summary>
		/// Является актуальной
		/// </summary>
		[Info(Language.RU, "Актуальная", Key = "IsActual")]
		public bool Актуальная
		{
			get { return IsActual; }
		}

		/// <summary>
		/// Установлена
		/// </summary>
		[Info(Language.RU, Key = "IsSet")]
		public bool Установлена
		{
			get { return IsSet; }
		}

		/// <summary>
		/// Резолюция
		/// </summary>
		[Info(Language.RU, Key = "Resolution")]
		public string Резолюция
		{
			get { return Resolution; }
		}

		/// <summary>
		/// Установлена цифровая подпись
		/// </summary>
		[Info(Language.RU, "Установлена цифровая подпись", Key = "HasDigitalSignature")]
		public bool УстановленаЦифроваяПодпись
		{
			get { return HasDigitalSignature; }
		}
		#endregion

		#region Методы
		/// <summary>
		/// Удалить
		/// </summary>
		/// <returns>True, если удаление прошло успешно</returns>
		[Info(Language.RU, Key = "Delete")]
		public bool Удалить()
		{
			return Delete();
		}
		#endregion

		#endregion

		/// <summary>
		/// Gives the wrapped Signature to code that unwraps proxy values; null once Delete has
		/// succeeded.
		/// </summary>
		object IProxyValue.GetRealValue()
		{
			return Signature;
		}
	}

	/// <summary>
	/// List view over the owner object's signatures, where T is the accessor type that the subclass
	/// creates.
	/// </summary>
	public abstract class SignatureAccessorList<T> : MarshalByRefObject, IList<T>
		where T : SignatureAccessor
	{
		internal SignatureAccessorList(ObjectAccessor owner)
		{
			Owner = owner;

			owner.Context.Register(this);
		}

		protected abstract T CreateAccessor(Signature signature, MacroContext context);

		internal ObjectAccessor Owner { get; private set; }
		
		/// <summary>
		/// Rebuilt on every access with one new accessor per signature in the owner's order, so
		/// reading Count and then an index creates two separate sets of accessors.
		/// </summary>
		internal ReadOnlyCollection<T> Signatures
		{
			get
			{
				return Owner.Object.Signatures.Select(s => CreateAccessor(s, Owner.Context)).ToList().AsReadOnly();
			}
		}

		/// <summary>
		/// Доступ к подписи по наименованию типа подписи
		/// </summary>
		/// <param name="signatureType">Наименование типа подписи</param>
		/// <returns>Объект</returns>
		public T this[string signatureType]
		{
			get
			{
				// Takes the first signature whose type name equals the argument by ordinal,
				// case-sensitive string equality, or null if none matches; with two signatures of
				// type "A", the earlier one is returned.
				return Signatures.FirstOrDefault(s => s.Signature.SignatureObjectType.Name == signatureType);
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public int IndexOf(T item)
		{ 
			// Searches the owner's signatures for the wrapped Signature rather than the accessor,
			// because accessors are recreated on each read; a null item is searched for as a null
			// signature.
			return Owner.Object.Signatures.ToList().IndexOf(item?.Signature);
		}

		public void Insert(int index, T item)
		{
		}

		public void RemoveAt(int index)
		{
		}

		public T this[int index]
		{
			get
			{
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the
				// read-only collection.
				return Signatures[index];
			}
			set
			{
			}
		}

		public void Add(T item)
		{
		}

		public void Clear()
		{
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			Signatures.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return Signatures.Count;
			}
		}

		/// <summary>
		/// Reported as read-only because the contents come only from the owner's signatures.
		/// </summary>
		bool ICollection<T>.IsReadOnly
		{
			get { return true; }
		}

		public bool Remove(T item)
		{
			return false;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return Signatures.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class SignatureObjList : SignatureAccessorList<SignatureObj>
	{
		internal SignatureObjList(ObjectAccessor owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Builds the English-interface wrapper for each signature.
		/// </summary>
		protected override SignatureObj CreateAccessor(Signature signature, MacroContext context)
		{
			return SignatureObj.CreateInstance(signature, context);
		}
	}

	public class Подписи : SignatureAccessorList<Подпись>
	{
		internal Подписи(ObjectAccessor owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Builds the Russian-interface wrapper for each signature.
		/// </summary>
		protected override Подпись CreateAccessor(Signature signature, MacroContext context)
		{
			return Подпись.CreateInstance(signature, context);
		}
	}

}
