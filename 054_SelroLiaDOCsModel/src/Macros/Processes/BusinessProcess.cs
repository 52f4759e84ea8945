using System;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Базовый макропровайдер для бизнес-процессов, позволяющий при разработке макросов использовать параметры таких бизнес-процессов.
	/// </summary>
	public abstract class BaseStartingBusinessProcessMacroProvider : BusinessProcessMacroProvider
	{
		/// <summary>
		/// Shared by Object and Объект, so whichever is read first creates the accessor and the
		/// other language's property returns that same cached instance.
		/// </summary>
		private ObjectAccessor _object;

		protected BaseStartingBusinessProcessMacroProvider(EventContext context)
			: base(context)
		{
			// Data re-reads the context as BaseStartingBusinessProcessContextData; a null here
			// means the event context carries another data type, so construction fails at once
			// instead of failing later inside a macro.
			if (Data == null)
			{
				throw new InvalidOperationException("Invalid context data type");
			}
		}

		/// <summary>
		/// Получает данные процесса.
		/// </summary>
		public new BaseStartingBusinessProcessContextData Data => GetData<BaseStartingBusinessProcessContextData>();

		/// <summary>
		/// Wraps the attached object through the context data so the accessor is bound to this
		/// macro's Context.
		/// </summary>
		private T CreateAttachedObject<T>(Func<References.ReferenceObject, MacroContext, T> createAccessor)
			where T : ObjectAccessor
		{
			return Data.CreateProxyAttachedObject(createAccessor, Context);
		}

		/// <summary>
		/// Объект, к которому привязан бизнес-процесс.
		/// </summary>
		[Info(Language.EN)]
		public RefObj Object => MacroProvider.GetOrAddObj(ref _object, () => CreateAttachedObject(RefObj.CreateInstance));

		/// <summary>
		/// Набор объектов, к которым привязан бизнес-процесс.
		/// </summary>
		[Info(Language.EN)]
		public RefObjList Objects => Data.CreateProxyAttachedObjects(RefObjList.CreateInstance, Context);

		/// <summary>
		/// Набор дополнительных объектов, к которым привязан бизнес-процесс.
		/// </summary>
		[Info(Language.EN, "Auxiliary objects")]
		public RefObjList AppendantObjects => Data.CreateProxyAppendantObjects(RefObjList.CreateInstance, Context);

		/// <summary>
		/// Объект, к которому привязан бизнес-процесс.
		/// </summary>
		[Info(Language.RU, Key = "Object")]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объект Объект => MacroProvider.GetOrAddObj(ref _object, () => CreateAttachedObject(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance));

		/// <summary>
		/// Набор объектов, к которым привязан бизнес-процесс.
		/// </summary>
		[Info(Language.RU, Key = "Objects")]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объекты Объекты => Data.CreateProxyAttachedObjects(SelroLia.DOCs.Model.Macros.ObjectModel.Объекты.CreateInstance, Context);

		/// <summary>
		/// Набор дополнительных объектов, к которым привязан бизнес-процесс.
		/// </summary>
		[Info(Language.RU, "Вспомогательные объекты", Key = "AppendantObjects")]
		public SelroLia.DOCs.Model.Macros.ObjectModel.Объекты ВспомогательныеОбъекты => Data.CreateProxyAppendantObjects(SelroLia.DOCs.Model.Macros.ObjectModel.Объекты.CreateInstance, Context);
	}

	/// <summary>
	/// Базовый макропровайдер для событий формирования задания, позволяющий при разработке макросов использовать параметры заданий бизнес-процессов.
	/// </summary>
	public abstract class BeforeCreatingTaskMacroProvider : StateMacroProvider
	{
		/// <summary>
		/// Both caches are shared between the English and Russian properties; the first one read
		/// fixes the accessor type stored in the field.
		/// </summary>
		private MailTaskAccessor _mailTask;
		private ObjectAccessor _assignment;

		protected BeforeCreatingTaskMacroProvider(EventContext context)
			: base(context)
		{
			// Same guard as the starting provider: the context data must be
			// BeforeCreatingTaskContextData or the provider cannot be built.
			if (Data == null)
			{
				throw new InvalidOperationException("Invalid context data type");
			}
		}

		/// <summary>
		/// Получает данные процесса.
		/// </summary>
		public new BeforeCreatingTaskContextData Data => GetData<BeforeCreatingTaskContextData>();

		private T CreateMailTask<T>(Func<ProcessMailTask, MacroContext, T> creator)
		{
			return creator(Data.MailTask, Context);
		}

		private T CreateAssignment<T>(Func<References.ReferenceObject, MacroContext, T> creator)
		{
			return creator(Data.Assignment, Context);
		}

		/// <summary>
		/// Задание.
		/// </summary>
		[Info(Language.EN)]
		public MailTaskObj MailTask => MacroProvider.GetOrAddObj(ref _mailTask, () => CreateMailTask(MailTaskObj.CreateInstance));

		/// <summary>
		/// Поручение.
		/// </summary>
		[Info(Language.EN)]
		public RefObj Assignment => MacroProvider.GetOrAddObj(ref _assignment,
			() => CreateAssignment(RefObj.CreateInstance));

		/// <summary>
		/// Тема задания.
		/// </summary>
		[Info(Language.EN)]
		public string Subject
		{
			get
			{
				// The mail task takes precedence over the assignment; with neither present the
				// subject is null.
				if (Data.MailTask != null)
				{
					return Data.MailTask.Subject;
				}

				if (Data.Assignment != null)
				{
					return Data.Assignment.Name.Value;
				}

				return null;
			}
		}

		/// <summary>
		/// Текст задания.
		/// </summary>
		[Info(Language.EN)]
		public string Body
		{
			get
			{
				// Same order as Subject: mail task body first, then the assignment description,
				// otherwise null.
				if (Data.MailTask != null)
				{
					return Data.MailTask.Body;
				}

				if (Data.Assignment != null)
				{
					return Data.Assignment.Description.Value;
				}

				return null;
			}
		}

		/// <summary>
		/// Список исполнителей задания.
		/// </summary>
		[Info(Language.EN)]
		public RefObjList Executors
		{
			get
			{
				// Mail task executors are mapped to their users, assignment executors to their
				// Executor field; returns null rather than an empty list when neither source
				// exists.
				if (Data.MailTask != null)
				{
					return new RefObjList(Data
						.MailTask
						.Executors
						.Select(e => e.User).ToList(), Context);
				}
				if (Data.Assignment != null)
				{
					return new RefObjList(Data
						.Assignment
						.Executors
						.AsList
						.Select(e => e.Executor).ToList(), Context);
				}

				return null;
			}
		}

		/// <summary>
		/// Задание.
		/// </summary>
		[Info(Language.RU, Key = "MailTask")]
		public ObjectModel.Задание Задание => MacroProvider.GetOrAddObj(ref _mailTask, () => CreateMailTask(ObjectModel.Задание.CreateInstance));

		/// <summary>
		/// Поручение.
		/// </summary>
		[Info(Language.RU, Key = "Assignment")]
		public ObjectModel.Объект Поручение => MacroProvider.GetOrAddObj(ref _assignment,
			() => CreateAssignment(ObjectModel.Объект.CreateInstance));

		/// <summary>
		/// Тема задания.
		/// </summary>
		[Info(Language.RU, Key = nameof(Subject))]
		public string Тема => Subject;

		/// <summary>
		/// Текст задания.
		/// </summary>
		[Info(Language.RU, Key = "Body")]
		public string Текст => Body;

		/// <summary>
		/// Список исполнителей.
		/// </summary>
		[Info(Language.RU, Key = "Executors")]
		public ObjectModel.Объекты Исполнители
		{
			get
			{
				// Mirrors Executors but builds the Russian collection type; keep both branches in
				// step with Executors.
				if (Data.MailTask != null)
				{
					return new ObjectModel.Объекты(Data
						.MailTask
						.Executors
						.Select(e => e.User).ToList(), Context);
				}
				if (Data.Assignment != null)
				{
					return new ObjectModel.Объекты(Data
						.Assignment
						.Executors
						.AsList
						.Select(e => e.Executor).ToList(), Context);
				}

				return null;
			}
		}
	}
}
