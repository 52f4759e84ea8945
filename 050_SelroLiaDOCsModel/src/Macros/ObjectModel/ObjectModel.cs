/*
 * Exposes linked objects and mail messages to macro code through remotable wrapper objects.
 * LinkedObjectAccessor and LinkedObjectsAccessor resolve a link by name, either on a reference
 * object through path evaluation or on a hierarchy link through its hierarchy group's relations,
 * and wrap what they find as typed accessors. MailMessageAccessor wraps a MailMessage together
 * with its recipients, copy recipients and attachments. It exposes English members and
 * Russian-named twins, and both sets route to the same private helpers. The linked-object and mail
 * accessors register themselves with the macro context on construction, and their
 * InitializeLifetimeService overrides return null so remoting leases never expire.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Gets or sets a single linked object by link name. Exactly one owner field is set, chosen by
	/// the constructor used, and every indexer branch tests _objectOwner first.
	/// </summary>
	public class LinkedObjectAccessor<T> : MarshalByRefObject
		where T : ObjectAccessor
	{
		readonly ObjectAccessor _objectOwner;
		/// <summary>
		/// Null whenever _objectOwner is set, so the hierarchy branches below run only for
		/// accessors built from a HierarchyLinkAccessor.
		/// </summary>
		readonly HierarchyLinkAccessor _hierarchyLinkOwner;
		/// <summary>
		/// Turns a found ReferenceObject into the typed accessor T; this class always passes null
		/// as its third argument.
		/// </summary>
		readonly ObjectAccessor.CreateInstanceDelegate<T> _objectCreator;

		/// <summary>
		/// Shared by both public constructors, so every instance is registered with the owner's
		/// context before the owner field is assigned.
		/// </summary>
		LinkedObjectAccessor(MacroContext context, ObjectAccessor.CreateInstanceDelegate<T> objectCreator)
		{
			_objectCreator = objectCreator;

			context.Register(this);
		}

		internal LinkedObjectAccessor(ObjectAccessor owner, ObjectAccessor.CreateInstanceDelegate<T> objectCreator)
			: this(owner.Context, objectCreator)
		{
			_objectOwner = owner;
		}

		internal LinkedObjectAccessor(HierarchyLinkAccessor owner, ObjectAccessor.CreateInstanceDelegate<T> objectCreator)
			: this(owner.Context, objectCreator)
		{
			_hierarchyLinkOwner = owner;
		}

		public T this[string linkName]
		{
			get
			{
				if (_objectOwner != null)
				{
					// Path evaluation for the object owner runs with WithStaticReference turned
					// off.
					PathCalculationSettings settings = new PathCalculationSettings();
					settings.WithStaticReference = false;

					var value = _objectOwner.Object.GetObjectValue(linkName, settings, false);

					// Anything that is not a single object value, such as a collection, yields
					// null rather than an exception.
					if (!value.IsObject)
						return null;

					return _objectCreator(((ReferenceObjectValue)value).Object, _objectOwner.Context, null);
				}

				// The link name is matched against the relations of the reference's hierarchy
				// group. A missing hierarchy group or relation leaves group null, and the getter
				// then returns null.
				var group = _hierarchyLinkOwner.HierarchyLink.Reference.ParameterGroup.HierarchyGroup?.GetRelations().Find(linkName);
				// Only to-one links are searched, so a name that matches a to-many relation finds
				// nothing here.
				ReferenceObject linkedObject = (group != null) ? _hierarchyLinkOwner.HierarchyLink.Links.ToOne.Find(group)?.LinkedObject : null;

				if (linkedObject != null)
					return _objectCreator(linkedObject, _hierarchyLinkOwner.Context, null);

				return null;
			}
			set
			{
				if (_objectOwner != null)
				{
					ReferenceObject owner = _objectOwner.Object;

					// The name must parse as a path on the owner's parameter group and end in a
					// link item that is not one-to-many. Any other name, including an unknown one,
					// raises ArgumentException with the link name and the owner's class.
					if (!ReferencePath.TryParse(linkName, owner.Reference.ParameterGroup, out var path) || !(path.CurrentItem is LinkPathItem item) || item.IsOneToMany())
						throw new ArgumentException(String.Format(Resources.Strings.Messages.ClassDoesNotContainLinkError, linkName, owner.Class), nameof(linkName));

					// Runs after validation, so a rejected link name never raises the change
					// notification.
					_objectOwner.OnChanging();

					// A null value passes null as the linked object; otherwise the wrapped
					// ReferenceObject is stored.
					owner.SetLinkedObject(item.Group, value?.Object);
				}
				else
				{
					Reference owner = _hierarchyLinkOwner.HierarchyLink.Reference;
					var group = owner.ParameterGroup.HierarchyGroup?.GetRelations().Find(linkName);

					// Unlike the getter, the setter treats an unknown relation name as an error
					// instead of silently doing nothing.
					if (group == null)
						throw new ArgumentException(String.Format(Resources.Strings.Messages.HierarchyGroupDoesNotContainLinkError, owner.Name, linkName), nameof(linkName));

					_hierarchyLinkOwner.OnChanging();

					_hierarchyLinkOwner.HierarchyLink.SetLinkedObject(group, value?.Object);
				}
			}
		}

		/// <summary>
		/// A null lease keeps the remoting proxy alive for as long as the macro holds it.
		/// </summary>
		public override Object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Read-only counterpart for multi-valued links. It returns a TList of accessors and never
	/// returns null.
	/// </summary>
	public class LinkedObjectsAccessor<T, TList> : MarshalByRefObject
		where T : ObjectAccessor
		where TList : ObjectAccessorList<T>, new()
	{
		readonly ObjectAccessor _objectOwner;
		readonly HierarchyLinkAccessor _hierarchyLinkOwner;

		internal LinkedObjectsAccessor(ObjectAccessor owner)
		{
			_objectOwner = owner;
			owner.Context.Register(this);
		}

		internal LinkedObjectsAccessor(HierarchyLinkAccessor owner)
		{
			_hierarchyLinkOwner = owner;
			owner.Context.Register(this);
		}

		public TList this[string linkName]
		{
			get
			{
				if (_objectOwner != null)
				{
					PathCalculationSettings settings = new PathCalculationSettings();
					settings.WithStaticReference = false;

					var value = _objectOwner.Object.GetObjectValue(linkName, settings, false);

					// A non-collection value or an empty collection gives a fresh empty TList, so
					// callers can iterate without a null check.
					if (!value.IsCollection || ((ObjectValueCollection)value).Count == 0)
						return new TList();

					// Non-object entries in the collection are skipped, so the list can be shorter
					// than Count.
					IEnumerable<ReferenceObject> linkedObjects = ((ObjectValueCollection)value).Where(val => val.IsObject).Select(val => ((ReferenceObjectValue)val).Object);

					TList list = new TList();
					list.Initialize(linkedObjects, _objectOwner.Context, null);
					return list;
				}

				var group = _hierarchyLinkOwner.HierarchyLink.Reference.ParameterGroup.HierarchyGroup?.GetRelations().Find(linkName);
				// Stays null when no relation matches, because TryGetObjects is then never called.
				List<ReferenceObject> links = null;

				if (group != null)
					_hierarchyLinkOwner.HierarchyLink.TryGetObjects(group.Guid, out links);

				// Covers both the unmatched relation, where links is still null, and a relation
				// with no objects; both give an empty list.
				if (links.IsNullOrEmpty())
					return new TList();

				TList hierarchyList = new TList();
				hierarchyList.Initialize(links, _hierarchyLinkOwner.Context, null);
				return hierarchyList;
			}
		}

		public override Object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Wraps a MailBodyType value. GetRealValue hands the raw enum back through IProxyValue. The
	/// static members provide English-typed and Russian-typed instances for Text, Rtf and Html.
	/// </summary>
	public class MailBodyTypeAccessor : MarshalByRefObject, IProxyValue
	{
		protected MailBodyTypeAccessor(MailBodyType mailBodyType)
		{
			MailBodyType = mailBodyType;
		}

		internal MailBodyType MailBodyType { get; }

		public Object GetRealValue()
		{
			return MailBodyType;
		}

		/// <summary>
		/// The static instances are created once when the type initializes. The BodyType getters
		/// create new instances on each read, so comparing by reference with these statics is not
		/// reliable.
		/// </summary>
		[Info(Language.EN)]
		public static MailBodyTypeObj Text { get; } = MailBodyTypeObj.CreateInstance(MailBodyType.Text);
		[Info(Language.EN)]
		public static MailBodyTypeObj Rtf { get; } = MailBodyTypeObj.CreateInstance(MailBodyType.Rtf);
		[Info(Language.EN)]
		public static MailBodyTypeObj Html { get; } = MailBodyTypeObj.CreateInstance(MailBodyType.Html);

		/// <summary>
		/// Key ties each Russian member to its English counterpart of the same format.
		/// </summary>
		[Info(Language.RU, "Формат Текст", Key="Text")]
		public static ФорматТекста ФорматТекст { get; } = ФорматТекста.CreateInstance(MailBodyType.Text);
		[Info(Language.RU, "Формат RTF", Key="Rtf")]
		public static ФорматТекста ФорматRtf { get; } = ФорматТекста.CreateInstance(MailBodyType.Rtf);
		[Info(Language.RU, "Формат HTML", Key="Html")]
		public static ФорматТекста ФорматHtml { get; } = ФорматТекста.CreateInstance(MailBodyType.Html);
	}

	[TypeInfo(Language.EN, "Mail body type")]
	public class MailBodyTypeObj : MailBodyTypeAccessor
	{
		MailBodyTypeObj(MailBodyType mailBodyType)
			: base(mailBodyType)
		{
		}

		/// <summary>
		/// With no argument the instance wraps MailBodyType.Text.
		/// </summary>
		internal static MailBodyTypeObj CreateInstance(MailBodyType mailBodyType = MailBodyType.Text)
		{
			return new MailBodyTypeObj(mailBodyType);
		}
	}

	[TypeInfo(Language.RU, "Формат текста", Key="MailBodyTypeObj")]
	public class ФорматТекста : MailBodyTypeAccessor
	{
		ФорматТекста(MailBodyType mailBodyType)
			: base(mailBodyType)
		{
		}

		/// <summary>
		/// Same default as MailBodyTypeObj: Text when no format is given.
		/// </summary>
		internal static ФорматТекста CreateInstance(MailBodyType mailBodyType = MailBodyType.Text)
		{
			return new ФорматТекста(mailBodyType);
		}
	}

	/// <summary>
	/// Adapter between macro code and a MailMessage. Getters read through to the live message, and
	/// list-valued members return fresh snapshots.
	/// </summary>
	public class MailMessageAccessor : MarshalByRefObject, IProxyValue
	{
		internal MailMessageAccessor(MailMessage mailMessage, MacroContext macroContext)
		{
			// A null message throws at once. The context is not checked, but it is used straight
			// away for registration.
			MailMessage = mailMessage ?? throw new ArgumentNullException(nameof(mailMessage));
			Context = macroContext;
			Context.Register(this);

			// The wrappers are built once over the message's own collections, so edits through
			// them change the message itself.
			_fileAttachments = new Wrappers.FileAttachmentsWrapper(MailMessage.Attachments);
			_recipients = new Wrappers.RecipientsWrapper(MailMessage.To);
			_copyRecipients = new Wrappers.RecipientsWrapper(MailMessage.Copy);
		}

        public override object InitializeLifetimeService()
		{
			return null;
		}

		internal MailMessage MailMessage { get; private set; }

		protected internal MacroContext Context { get; private set; }

		readonly Wrappers.FileAttachmentsWrapper _fileAttachments;
		readonly Wrappers.RecipientsWrapper _recipients;
		readonly Wrappers.RecipientsWrapper _copyRecipients;

		#region Основные параметры

		/// <summary>
		/// A new UserRefObj wraps the account owner on every read.
		/// </summary>
		[Info(Language.EN)]
		public UserRefObj Owner =>
			UserRefObj.CreateInstance(MailMessage.Account.Owner, Context);

		[Info(Language.EN)]
		public List<UserRefObj> Recipients => GetRecipients(_recipients);

		/// <summary>
		/// Returns false only for a null user; any non-null user is passed to the wrapper and
		/// reported as added.
		/// </summary>
		[Info(Language.EN, "Add recipient")]
		public bool AddRecipient(UserRefObj user)
		{
			return AddRecipient(user?.Object);
		}

		[Info(Language.EN, "Delete recipient")]
		public bool DeleteRecipient(UserRefObj user)
		{
			return DeleteRecipient(user?.Object);
		}

		[Info(Language.EN, "Copy recipient")]
		public List<UserRefObj> CopyRecipients => GetRecipients(_copyRecipients);

		[Info(Language.EN, "Add copy recipient")]
		public bool AddCopyRecipient(UserRefObj user)
		{
			return AddCopyRecipient(user?.Object);
		}

		[Info(Language.EN, "Delete copy recipient")]
		public bool DeleteCopyRecipient(UserRefObj user)
		{
			return DeleteCopyRecipient(user?.Object);
		}

		[Info(Language.EN)]
		public string Subject
		{
			get
			{
				return MailMessage.Subject;
			}
			set
			{
				MailMessage.Subject = value;
			}
		}

		[Info(Language.EN)]
		public string Body
		{
			get
			{
				return MailMessage.Body;
			}
			set
			{
				MailMessage.Body = value;
			}
		}

		/// <summary>
		/// The getter wraps the message's current format in a new instance; the setter stores only
		/// the wrapped enum value.
		/// </summary>
		[Info(Language.EN, "Body type")]
		public MailBodyTypeObj BodyType
		{
			get
			{
				return MailBodyTypeObj.CreateInstance(MailMessage.BodyType);
			}
			set
			{
				MailMessage.BodyType = value.MailBodyType;
			}
		}

		[Info(Language.EN, "Send date")]
		public DateTime? SendDate => MailMessage.SentDate;

		[Info(Language.EN, "Received date")]
		public DateTime? ReceivedDate => MailMessage.ReceivedDate;

		[Info(Language.EN, "Read date")]
		public DateTime? ReadDate => MailMessage.ReadDate;

		[Info(Language.EN)]
		public void Save() => MailMessage.Save();

		[Info(Language.EN)]
		public void Send() => MailMessage.Send();

		/// <summary>
		/// Returns the message's own result, unlike the Russian Удалить, which discards it.
		/// </summary>
		[Info(Language.EN)]
		public bool Delete() => MailMessage.Delete();
		#endregion

		#region Вложения

		[Info(Language.EN, "File attachments")]
		public List<String> FileAttachments
		{
			get => GetFileAttachments();
		}

		[Info(Language.EN, "Add file attachment")]
		public bool AddFileAttachments(String filePath)
		{
			// The path must name a file that exists on disk when the call is made. An empty path
			// or a missing file gives false without touching the attachments.
			if(String.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
				return false;

			_fileAttachments.Add(filePath);

			return true;
		}

		[Info(Language.EN, "Delete file attachment")]
		public bool DeleteFileAttachment(String filePath)
		{
			// The same existence check applies on removal; after it, the result depends on whether
			// the wrapper held the path.
			if(String.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
				return false;

			return _fileAttachments.Remove(filePath);
		}

		/// <summary>
		/// Only ObjectAttachment entries count; file attachments in the same collection are left
		/// out.
		/// </summary>
		[Info(Language.EN, "Ref obj attachments")]
		public RefObjList RefObjAttachments =>
			RefObjList.CreateInstance(GetObjectAttachments(), Context);

		[Info(Language.EN, "Add ref obj attachment")]
		public bool AddRefObjAttachment(RefObj refObj)
		{
			return AddRefObjAttachment(refObj?.Object);
		}

		[Info(Language.EN, "Delete ref obj attachment")]
		public bool DeleteRefObjAttachment(RefObj refObj)
		{
			return DeleteRefObjAttachment(refObj?.Object);
		}
		#endregion

		#region Дополнительные атрибуты

		[Info(Language.EN)]
		public string Folder =>
			MailMessage.Folder.Name;
		#endregion

		#region Реализация функций

		/// <summary>
		/// Each call builds a new list, so adding to or removing from the returned list does not
		/// change the message's recipients.
		/// </summary>
		List<UserRefObj> GetRecipients(Wrappers.RecipientsWrapper recipients)
		{
			return recipients.Select(r => UserRefObj.CreateInstance(r, Context)).ToList();
		}

		bool AddRecipient(User user)
		{
			if(user == null)
				return false;

			_recipients.Add(user);

			return true;
		}

		bool DeleteRecipient(User user)
		{
			return user != null && _recipients.Remove(user);
		}

		bool AddCopyRecipient(User user)
		{
			if(user == null)
				return false;

			_copyRecipients.Add(user);

			return true;
		}

		bool DeleteCopyRecipient(User user)
		{
			return user != null && _copyRecipients.Remove(user);
		}

		List<String> GetFileAttachments()
		{
			return _fileAttachments.ToList();
		}

		IEnumerable<ReferenceObject> GetObjectAttachments()
		{
			return MailMessage.Attachments.OfType<ObjectAttachment>().Select(oa => oa.Object);
		}

		/// <summary>
		/// Null input or an object already attached gives false; in all other cases the object is
		/// appended and true is returned.
		/// </summary>
		bool AddRefObjAttachment(ReferenceObject referenceObject)
		{
			if(referenceObject == null)
				return false;

			// Duplicates are found by comparing Guid values, so a different instance of the same
			// object is still rejected.
			if(MailMessage.Attachments.OfType<ObjectAttachment>().Any(oa => oa.Object.Guid == referenceObject.Guid))
				return false;

			MailMessage.Attachments.Add(new ObjectAttachment(referenceObject));

			return true;
		}

		bool DeleteRefObjAttachment(ReferenceObject referenceObject)
		{
			if(referenceObject == null)
				return false;

			// Removal finds the first object attachment whose Object is == to the argument;
			// removing it from the message's collection decides the result.
			var attachment = MailMessage.Attachments.OfType<ObjectAttachment>().FirstOrDefault(oa => oa.Object == referenceObject);

			return attachment != null && MailMessage.Attachments.Remove(attachment);
		}

		#endregion

		#region Обертка макрообъекта

		/// <summary>
		/// Signature used to create typed mail accessors from a message and a macro context.
		/// </summary>
		protected internal delegate T CreateInstanceDelegate<T>(MailMessage mailMessage, MacroContext context) where T : MailMessageAccessor;

		#region Основные параметры

		/// <summary>
		/// The Russian-named members mirror the English API, and each Key names the English member
		/// it maps to.
		/// </summary>
		[Info(Language.RU, Key = "Owner")]
		public Объект Владелец =>
			Пользователь.CreateInstance(MailMessage.Account.Owner, Context);

		[Info(Language.RU, Key = "Recipients")]
		public List<Пользователь> Получатели => ПолучитьПолучателей(_recipients);

		[Info(Language.RU, "Добавить получателя", Key = "AddRecipient")]
		public bool ДобавитьПолучателя(Пользователь пользователь)
		{
			return AddRecipient(пользователь?.Object);
		}

		[Info(Language.RU, "Удалить получателя", Key = "DeleteRecipient")]
		public bool УдалитьПолучателя(Пользователь пользователь)
		{
			return DeleteRecipient(пользователь?.Object);
		}

		[Info(Language.RU, "Получатели копии", Key = "CopyRecipients")]
		public List<Пользователь> ПолучателиКопии => ПолучитьПолучателей(_copyRecipients);

		[Info(Language.RU, "Добавить получателя копии", Key = "AddCopyRecipient")]
		public bool ДобавитьПолучателяКопии(Пользователь пользователь)
		{
			return AddCopyRecipient(пользователь?.Object);
		}

		[Info(Language.RU, "Удалить получателя копии", Key = "DeleteCopyRecipient")]
		public bool УдалитьПолучателяКопии(Пользователь пользователь)
		{
			return DeleteCopyRecipient(пользователь?.Object);
		}

		[Info(Language.RU, Key = "Subject")]
		public string Заголовок 
		{ 
			get
			{
				return Subject;
			}
			set
			{
				Subject = value;
			}
		}

		[Info(Language.RU, Key = "Body")]
		public string Текст 
		{ 
			get
			{
				return Body;
			}
			set
			{
				Body = value;
			}
		}

		[Info(Language.RU, "Формат текста", Key = "BodyType")]
		public ФорматТекста ФорматТекста 
		{
			get
			{
				return ФорматТекста.CreateInstance(MailMessage.BodyType);
			}
			set
			{
				MailMessage.BodyType = value.MailBodyType;
			}
		}

		[Info(Language.RU, "Время отправки", Key = "SendDate")]
		public DateTime? ВремяОтправки => SendDate;

		[Info(Language.RU, "Время получения", Key = "ReceivedDate")]
		public DateTime? ВремяПолучения => ReceivedDate;

		[Info(Language.RU, "Время прочтения", Key = "ReadDate")]
		public DateTime? ВремяПрочтения => ReadDate;

		[Info(Language.RU, Key = "Save")]
		public void Сохранить() => Save();

		[Info(Language.RU, Key = "Send")]
		public void Отправить() => Send();

		/// <summary>
		/// The bool returned by Delete is dropped here, so Russian-language macros cannot see
		/// whether deletion succeeded.
		/// </summary>
		[Info(Language.RU, Key = "Delete")]
		public void Удалить() => Delete();

		#endregion

		#region Вложения

		[Info(Language.RU, Key = "FileAttachments")]
		public List<String> ФайлыВложения 
		{
			get
			{
				return FileAttachments;
			}
		}

		[Info(Language.RU, Key = "AddFileAttachments")]
		public bool ДобавитьФайлВложения(String путьКФайлу)
		{
			return AddFileAttachments(путьКФайлу);
		}

		[Info(Language.RU, Key = "DeleteFileAttachment")]
		public bool УдалитьФайлВложения(String путьКФайлу)
		{
			return DeleteFileAttachment(путьКФайлу);
		}

		[Info(Language.RU, Key = "RefObjAttachments")]
		public Объекты ОбъектыВложения =>
			Объекты.CreateInstance(GetObjectAttachments(), Context);

		[Info(Language.RU, Key = "AddRefObjAttachment")]
		public bool ДобавитьОбъектВложения(Объект объект)
		{
			return AddRefObjAttachment(объект?.Object);
		}

		[Info(Language.RU, Key = "DeleteRefObjAttachment")]
		public bool УдалитьОбъектВложения(Объект объект)
		{
			return DeleteRefObjAttachment(объект?.Object);
		}
		#endregion

		#region Дополнительные атрибуты

		[Info(Language.RU, Key = "Folder")]
		public string Папка => Folder;
		#endregion
        #region Реализация функций

        /// <summary>
        /// Twin of GetRecipients that produces Пользователь wrappers instead of UserRefObj.
        /// </summary>
        List<Пользователь> ПолучитьПолучателей(Wrappers.RecipientsWrapper recipients)
		{
			return recipients.Select(r => Пользователь.CreateInstance(r, Context)).ToList();
		}

		#endregion
		#endregion
		/// <summary>
		/// Returns the wrapped MailMessage itself, so code that unwraps proxies works on the live
		/// message.
		/// </summary>
		public Object GetRealValue()
		{
			return MailMessage;
		}

		public override string ToString()
		{
			return MailMessage.ToString();
		}
	}
}
