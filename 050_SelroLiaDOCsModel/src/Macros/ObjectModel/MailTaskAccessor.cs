/*
 * Wraps a MailTask for macro scripts, exposing its subject, body, dates, executors and attachments
 * twice: once under English names and once under Russian-named twins whose Info Key names the
 * English member they mirror. Every property reads or writes straight through to the wrapped task,
 * and every Add/Delete method edits the task's Executors or Attachments collection directly.
 * Executors are found either by full name, through a UserReference built on the context's
 * connection, or by unwrapping a script object and casting it to User. The list-valued properties
 * build a fresh list on every read, so changing a returned list leaves the task's own collections
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public class MailTaskAccessor : MarshalByRefObject, IProxyValue
    {
        internal MailTaskAccessor(MailTask mailTask, MacroContext macroContext)
        {
            // The context is stored and told about this accessor before the task is checked, so a
            // null macroContext fails here at the Register call.
            Context = macroContext;
            Context.Register(this);

            // A null task is rejected, so every member below can dereference MailTask without
            // checking it.
            MailTask = mailTask ?? throw new ArgumentNullException(nameof(mailTask));
        }

        #region Implicit

        internal MacroContext Context { get; }

        /// <summary>
        /// Returning null gives the remoting proxy an infinite lease, so a script's cross-domain
        /// reference to this accessor does not expire while it is held.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        #endregion

        #region Common

        internal MailTask MailTask { get; }

        /// <summary>
        /// Unwraps the accessor; a null accessor gives a null task instead of throwing.
        /// </summary>
        public static explicit operator MailTask(MailTaskAccessor accessor)
        {
            return accessor?.MailTask;
        }

        public override string ToString()
        {
            return MailTask.ToString();
        }

        /// <summary>
        /// Hashing and equality both defer to the wrapped task, so two accessors over the same task
        /// hash alike and compare equal.
        /// </summary>
        public override int GetHashCode()
        {
            return MailTask.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // For anything that is not a MailTaskAccessor, the comparison falls back to the base
            // Equals.
            if (!(obj is MailTaskAccessor accessor))
                return base.Equals(obj);

            return MailTask.Equals(accessor.MailTask);
        }

        #endregion

        #region Properties

        [Info(Language.EN)]
        public string Subject
        {
            get => MailTask.Subject;
            set => MailTask.Subject = value;
        }

        [Info(Language.EN)]
        public string Body
        {
            get => MailTask.Body;
            set => MailTask.Body = value;
        }

        [Info(Language.EN, "Start date")]
        public DateTime? StartDate
        {
            get => MailTask.StartDate;
            set => MailTask.StartDate = value;
        }

        [Info(Language.EN, "End date")]
        public DateTime? EndDate
        {
            get => MailTask.EndDate;
            set => MailTask.EndDate = value;
        }

        [Info(Language.EN, "Check date")]
        public DateTime? CheckDate
        {
            get => MailTask.CheckDate;
            set => MailTask.CheckDate = value;
        }

        [Info(Language.EN)]
        public RefObjList Executors
        {
            // Builds a new list of the executors' users on every read, so adding to the returned
            // list does not add executors; use AddExecutor instead.
            get => new RefObjList(MailTask.Executors.Select(e => e.User).ToList(), Context);
        }

        [Info(Language.EN)]
        public List<string> FileAttachments
        {
            // Only FileAttachment entries are listed; object attachments are skipped, and the
            // paths are copied into a new list.
            get => MailTask.Attachments.OfType<FileAttachment>().Select(fa => fa.FilePath).ToList();
        }

        [Info(Language.EN, "RefObj attachments")]
        public RefObjList RefObjAttachments
        {
            get
            {
                // The attached reference objects are copied into a new list and handed over
                // read-only, so the wrapper cannot change the task's attachments.
                List<ReferenceObject> refObjList = new List<ReferenceObject>();
                refObjList.AddRange(MailTask.Attachments.OfType<ObjectAttachment>().Select(oa => oa.Object));
                return new RefObjList(refObjList.AsReadOnly(), Context);
            }
        }

        [Info(Language.EN, "Property hyperlink")]
        public string PropertyHyperlink
        {
            get => MailTask.GetPropertyHyperlink(null);
        }

        [Info(Language.EN, "Hyperlink")]
        public string Hyperlink
        {
            get => MailTask.GetHyperlink(null);
        }

        #endregion

        #region Methods

        [Info(Language.EN)]
        public void Save()
        {
            MailTask.Save();
        }

        [Info(Language.EN)]
        public void Send()
        {
            MailTask.Send();
        }

        [Info(Language.EN, "Add executor")]
        public bool AddExecutor(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return false;

            // A new UserReference is created on every call and is bound to the macro context's
            // connection.
            UserReference users = new UserReference(Context.Connection);
            User user = users.FindUser(fullName);
            if (user == null)
                return false;

            // The duplicate check compares users with ==, which stops the same user from being
            // listed twice.
            if (MailTask.Executors.Any(e => e.User == user))
                return true;

            MailTask.Executors.Add(new MailTaskExecutor(user));

            return true;
        }

        [Info(Language.EN, "Add executor")]
        public bool AddExecutor(RefObj user)
        {
            // The script object is unwrapped to its reference object, and the as-cast gives null
            // for any object that is not a User. Such an object, like a null argument, makes the
            // method return false.
            var userObject = user != null ? (ReferenceObject)(ObjectAccessor)user as User : null;

            if (userObject == null)
                return false;

            if (MailTask.Executors.Any(e => e.User == userObject))
                return true;

            MailTask.Executors.Add(new MailTaskExecutor(userObject));

            return true;
        }

        [Info(Language.EN, "Delete executor")]
        public bool DeleteExecutor(string fullName)
        {
            if (string.IsNullOrEmpty(fullName))
                return false;

            // The match is an exact, case-sensitive string comparison on the full name, and only
            // the first matching executor is removed. The result is false when nothing matches or
            // when Remove reports failure.
            MailTaskExecutor executor = MailTask.Executors.FirstOrDefault(e => (string)e.User.FullName == fullName);

            return executor != null && MailTask.Executors.Remove(executor);
        }

        [Info(Language.EN, "Delete executor")]
        public bool DeleteExecutor(RefObj executor)
        {
            return DeleteExecutorCore(executor);
        }

        /// <summary>
        /// Shared by the English RefObj overload and the Russian Объект overload, since both
        /// wrapper types are passed in as ObjectAccessor. Objects that are not Users, and null,
        /// return false.
        /// </summary>
        private bool DeleteExecutorCore(ObjectAccessor objectAccessor)
        {
            var userObject = objectAccessor != null ? (ReferenceObject)objectAccessor as User : null;

            if (userObject == null)
                return false;

            MailTaskExecutor executor = MailTask.Executors.FirstOrDefault(e => e.User == userObject);

            return executor != null && MailTask.Executors.Remove(executor);
        }

        [Info(Language.EN, "Add file attachment")]
        public bool AddFileAttachment(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            // Neither the path nor duplicates are checked, so attaching the same path twice adds
            // two entries.
            MailTask.Attachments.Add(new FileAttachment(filePath));

            return true;
        }

        [Info(Language.EN, "Delete file attachment")]
        public bool DeleteFileAttachment(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            // Only the first file attachment whose path is exactly equal is removed. Calling the
            // method again removes the next duplicate, if there is one.
            FileAttachment attachment = MailTask.Attachments.OfType<FileAttachment>().FirstOrDefault(fa => fa.FilePath == filePath);

            return attachment != null && MailTask.Attachments.Remove(attachment);
        }

        [Info(Language.EN, "Add RefObj attachment")]
        public bool AddRefObjAttachment(RefObj refObj)
        {
            if (refObj == null)
                return false;

            // Unlike AddExecutor, any reference object is accepted here, not only users, and
            // duplicates are not filtered out.
            MailTask.Attachments.Add(new ObjectAttachment((ReferenceObject)(ObjectAccessor)refObj));

            return true;
        }

        [Info(Language.EN, "Delete RefObj attachment")]
        public bool DeleteRefObjAttachment(RefObj refObj)
        {
            if (refObj == null)
                return false;

            // Looks for the first object attachment whose object equals the unwrapped argument
            // under ==, and removes only that one.
            ObjectAttachment attachment = MailTask.Attachments.OfType<ObjectAttachment>().FirstOrDefault(oa => oa.Object == (ReferenceObject)(ObjectAccessor)refObj);

            return attachment != null && MailTask.Attachments.Remove(attachment);
        }

        #endregion

        #region Russian Properties

        /// <summary>
        /// The Russian members do the same work as their English twins. Several simply call the
        /// English member; others repeat its body with the Russian wrapper types.
        /// </summary>
        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, Key = "Subject")]
        public string Тема
        {
            get => MailTask.Subject;
            set => MailTask.Subject = value;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, Key = "Body")]
        public string Текст
        {
            get => MailTask.Body;
            set => MailTask.Body = value;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Дата начала", Key = "StartDate")]
        public DateTime? ДатаНачала
        {
            get => MailTask.StartDate;
            set => MailTask.StartDate = value;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Дата завершения", Key = "EndDate")]
        public DateTime? ДатаЗавершения
        {
            get => MailTask.EndDate;
            set => MailTask.EndDate = value;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Контрольная дата", Key = "CheckDate")]
        public DateTime? КонтрольнаяДата
        {
            get => MailTask.CheckDate;
            set => MailTask.CheckDate = value;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, Key = "Executors")]
        public Объекты Исполнители
        {
            // Same user list as Executors, but wrapped in Объекты for Russian-named scripts.
            get => new Объекты(MailTask.Executors.Select(e => e.User).ToList(), Context);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Файлы вложения", Key = "FileAttachments")]
        public List<string> ФайлыВложения
        {
            get => FileAttachments;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Объекты вложения", Key = "RefObjAttachments")]
        public Объекты ОбъектыВложения
        {
            get
            {
                List<ReferenceObject> refObjList = new List<ReferenceObject>();
                refObjList.AddRange(MailTask.Attachments.OfType<ObjectAttachment>().Select(oa => oa.Object));
                return new Объекты(refObjList.AsReadOnly(), Context);
            }
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Ссылка на свойства", Key = "PropertyHyperlink")]
        public string СсылкаНаСвойства
        {
            get => PropertyHyperlink;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Ссылка на запись", Key = "Hyperlink")]
        public string СсылкаНаЗапись
        {
            get => Hyperlink;
        }

        #endregion

        #region Russian Methods

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, Key = "Save")]
        public void Сохранить()
        {
            Save();
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, Key = "Send")]
        public void Отправить()
        {
            Send();
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Добавить исполнителя", Key = "AddExecutor")]
        public bool ДобавитьИсполнителя(string наименование)
        {
            return AddExecutor(наименование);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Добавить исполнителя", Key = "AddExecutor")]
        public bool ДобавитьИсполнителя(Объект пользователь)
        {
            // Repeats the logic of AddExecutor(RefObj) for the Russian wrapper: null or non-user
            // objects give false, and an existing executor gives true without being added again.
            var user = пользователь != null ? (ReferenceObject)(ObjectAccessor)пользователь as User : null;

            if (user == null)
                return false;

            if (MailTask.Executors.Any(e => e.User == user))
                return true;

            MailTask.Executors.Add(new MailTaskExecutor(user));

            return true;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Удалить исполнителя", Key = "DeleteExecutor")]
        public bool УдалитьИсполнителя(string исполнитель)
        {
            return DeleteExecutor(исполнитель);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Удалить исполнителя", Key = "DeleteExecutor")]
        public bool УдалитьИсполнителя(Объект исполнитель)
        {
            return DeleteExecutorCore(исполнитель);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Добавить файл вложения", Key = "AddFileAttachment")]
        public bool ДобавитьФайлВложения(string путьКФайлу)
        {
            return AddFileAttachment(путьКФайлу);
        }

        /// <summary>
        /// Kept under its older name and marked obsolete; it behaves exactly like
        /// УдалитьФайлВложения.
        /// </summary>
        [Obsolete("Используйте УдалитьФайлВложения")]
        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Удаляет файл вложения", Key = "DeleteFileAttachment")]
        public bool УдаляетФайлВложения(string путьКФайлу)
        {
            return DeleteFileAttachment(путьКФайлу);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Удаляет файл вложения", Key = "DeleteFileAttachment")]
        public bool УдалитьФайлВложения(string путьКФайлу)
        {
            return DeleteFileAttachment(путьКФайлу);
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Добавить объект вложения", Key = "AddRefObjAttachment")]
        public bool ДобавитьОбъектВложения(Объект объект)
        {
            if (объект == null)
                return false;

            MailTask.Attachments.Add(new ObjectAttachment((ReferenceObject)(ObjectAccessor)объект));

            return true;
        }

        [Info(SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language.RU, "Удалить объект вложения", Key = "DeleteRefObjAttachment")]
        public bool УдалитьОбъектВложения(Объект объект)
        {
            if (объект == null)
                return false;

            ObjectAttachment attachment = MailTask.Attachments.OfType<ObjectAttachment>().FirstOrDefault(oa => oa.Object == (ReferenceObject)(ObjectAccessor)объект);

            return attachment != null && MailTask.Attachments.Remove(attachment);
        }

        #endregion

        /// <summary>
        /// Lets a derived accessor re-wrap the same task and context through a factory, so the new
        /// wrapper shares this one's state.
        /// </summary>
        protected T CastFrom<T>(CreateInstanceDelegate<T> objectCreator) where T : MailTaskAccessor
        {
            return objectCreator(MailTask, Context);
        }

        protected internal delegate T CreateInstanceDelegate<T>(MailTask mailTask, MacroContext context) where T : MailTaskAccessor;

        /// <summary>
        /// Gives IProxyValue consumers the underlying MailTask rather than this wrapper.
        /// </summary>
        public object GetRealValue()
        {
            return MailTask;
        }
    }

}
