/*
 * Wraps a class object for macro code and exposes its name, identifier, non-system parameter
 * names, inheritance checks and link lookup under English and Russian names. Each Russian member
 * calls its English counterpart. Conversions let macros use the wrapper as a string and let
 * internal code unwrap it back to the class object, and comparison is handed to the wrapped class
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Groups;
using SelroLia.DOCs.Model.References.Macros.Objects;
using SelroLia.DOCs.Model.References.RecordControlCards;
using SelroLia.DOCs.Model.References.General;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Nomenclature.Categories;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Localizing;
using SelroLia.DOCs.Model.References.Boms;


namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Представляет класс объектов.
	/// </summary>
	public class ClassObjectAccessor : MarshalByRefObject, IComparable
	{
		internal ClassObjectAccessor(ClassObject classObject, MacroContext context)
		{
			ClassObject = classObject;

			Context = context;
			Context.Register(this);
		}

		#region Свойства

		protected internal MacroContext Context { get; private set; }

		internal ClassObject ClassObject { get; private set; }

		#endregion

		#region Кросс-доменный вызов

		/// <summary>
		/// Null means the remoting lease never expires, so a proxy held by a macro in another
		/// domain stays usable.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}

		#endregion

		#region Неявные преобразования

		public override string ToString()
		{
			// A wrapper with no class object yields an empty string, so Name never returns null.
			return ClassObject?.Name ?? string.Empty;
		}

		public static implicit operator String(ClassObjectAccessor classObjectAccessor)
		{
			return classObjectAccessor.ToString();
		}

		#endregion

		#region Явные преобразования

		public static explicit operator ClassObject(ClassObjectAccessor accessor)
		{
			// Unlike the string conversion, a null wrapper is not dereferenced here but converts
			// to a null class object.
			return accessor?.ClassObject;
		}

		#endregion

		#region Макрообертки (англ)

		#region Свойства (англ)

		[Info(Language.EN)]
		public String Name => ToString();

		[Info(Language.EN)]
		public Guid Guid => ClassObject.Guid;

		[Info(Language.EN)]
		public List<String> Parameters
		{
			get
			{
				// Builds a new list on every read, keeping only one-to-one parameters not marked
				// as system; changing the returned list does not change the class.
				return ClassObject.OneToOneParameters.Where(p => !p.IsSystem).Select(p => p.Name).ToList();
			}
		}

		#endregion

		#region Методы (англ)

		[Info(Language.EN, "Is Inherit")]
		public Boolean IsInherit(String className)
		{
			// Text that parses as a Guid is matched by identifier and anything else by class name;
			// for example, "Document" goes to the name check, while the text form of a Guid goes
			// to the Guid overload.
			return !Guid.TryParse(className, out var classGuid) ? ClassObject.IsInherit(className) : IsInherit(classGuid);
		}

		public Boolean IsInherit(Guid classGuid)
		{
			return ClassObject.IsInherit(classGuid);
		}

		[Info(Language.EN, "Contains Link")]
		public Boolean ContainsLink(String link)
		{
			// Searches one-to-one links, one-to-many links, one-to-many tables and any-reference
			// links in that order and stops at the first hit; the result is true if any of them
			// finds the name.
			return (object)(ClassObject.OneToOneLinks.Find(link) ??
				ClassObject.OneToManyLinks.Find(link) ??
				ClassObject.OneToManyTables.Find(link) ??
				(ParameterGroup)ClassObject.AnyReferenceLinks.Find(link)) != null;
		}

		#endregion

		#endregion

		#region Макрообертки (рус)

		#region Свойства (рус)

		[Info(Language.RU, Key = "Name")]
		public String Имя => Name;

		[Info(Language.RU, "Уникальный идентификатор", Key = "Guid")]
		public Guid УникальныйИдентификатор => Guid;

		[Info(Language.RU, Key = "Parameters")]
		public List<String> Параметры => Parameters;

		#endregion

		#region Методы (рус)

		[Info(Language.RU, "Порожден от", Key = "IsInherit")]
		public Boolean ПорожденОт(String имяТипа) => IsInherit(имяТипа);

		public Boolean ПорожденОт(Guid уникальныйИдентификаторТипа) => IsInherit(уникальныйИдентификаторТипа);

		[Info(Language.RU, "Содержит связь", Key = "ContainsLink")]
		public Boolean СодержитСвязь(String имяСвязи) => ContainsLink(имяСвязи);

		#endregion

		#endregion

		#region IComparable

		public int CompareTo(object obj)
		{
			// Any argument that is not a ClassObjectAccessor, including null, is compared as a
			// null class object.
			return ClassObject.CompareTo(obj is ClassObjectAccessor ? (obj as ClassObjectAccessor).ClassObject : null);
		}

		#endregion

	}
}
