using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue
{
	/// <summary>
	/// Класс объектов справочника "Очередь задач конвертации".
	/// </summary>
	public class ConversionTaskQueueType : ClassObject
	{
		internal ConversionTaskQueueType(ConversionTaskQueueTypes owner) : base(owner)
		{
		}

		public new ConversionTaskQueueTypes Classes => (ConversionTaskQueueTypes)base.Classes;

		public bool IsTaskGroup => IsInherit(ConversionTaskQueueTypes.Keys.TaskGroup);

		public bool IsConversionTask => IsInherit(ConversionTaskQueueTypes.Keys.ConversionTask);

		public bool IsSecondaryRepresentationTask => IsInherit(ConversionTaskQueueTypes.Keys.SecondaryRepresentationTask);
	}

	/// <summary>
	/// Классы справочника "Очередь задач конвертации": группы задач, задачи конвертации и задачи конвертации дополнительных представлений.
	/// </summary>
	public class ConversionTaskQueueTypes : SpecialClassTree<ConversionTaskQueueType>
	{
		/// <summary>
		/// Keys of this build (no stored structure of this reference gives them): name-based
		/// identifiers.
		/// </summary>
		public static class Keys
		{
			public static readonly Guid TaskGroup = new Guid("7291ab92-8f21-5528-987f-1913fc5f589a");
			public static readonly Guid ConversionTask = new Guid("f7ceda14-1509-54c4-b360-f73fa50af797");
			public static readonly Guid SecondaryRepresentationTask = new Guid("11ac8c66-b200-5757-b8d7-2de08532dccb");
		}

		internal ConversionTaskQueueTypes(ParameterGroup group) : base(group)
		{
		}

		public ConversionTaskQueueType TaskGroup => Find(Keys.TaskGroup);

		public ConversionTaskQueueType ConversionTask => Find(Keys.ConversionTask);

		public ConversionTaskQueueType SecondaryRepresentationTask => Find(Keys.SecondaryRepresentationTask);

		protected override ConversionTaskQueueType CreateClassObject(Guid classGuid)
		{
			return new ConversionTaskQueueType(this);
		}
	}

	/// <summary>
	/// Объект справочника "Очередь задач конвертации": группа задач или задача конвертации.
	/// </summary>
	public abstract class ConversionTaskQueueReferenceObject : SpecialReferenceObject<ConversionTaskQueueReference>
	{
		/// <summary>
		/// Keys of this build (name-based identifiers, see <see cref="ConversionTaskQueueTypes.Keys"/>).
		/// </summary>
		public static class FieldKeys
		{
			public static readonly Guid Name = new Guid("50dc4b8c-7c4a-5149-a78f-00caf062e4ac");
			public static readonly Guid Status = new Guid("7a0a925d-c014-563d-b609-81e470a06e3d");
			public static readonly Guid ObjectESP = new Guid("6740a646-0054-5246-9ef5-9a105d5488f3");
			public static readonly Guid ErrorText = new Guid("f7187209-9565-56e7-bf13-f894333a2cd3");
			public static readonly Guid ConversionConfigurationSettings = new Guid("05e30356-e143-5cbf-9f00-c417a26c8c65");
			public static readonly Guid ConversionFormat = new Guid("aa98bbbc-4cf8-5f97-ac94-e43fa4f0a5ca");
			public static readonly Guid OutputFileName = new Guid("57f3099d-8e8e-5dea-a339-d3ca52f3ed62");
			public static readonly Guid AttachFilesToObject = new Guid("745c9d22-f3fa-550f-b07d-dbdcf3d144de");
			public static readonly Guid PathPrototypeFile = new Guid("8eaa1917-8fc6-50a7-80c1-2106f5cf9c71");
			public static readonly Guid SecondaryRepresentationTemplate = new Guid("e442611b-4903-5fc6-b844-fa2114c54ae1");
		}

		public static class RelationKeys
		{
			public static readonly Guid ConversionModule = new Guid("016880ef-3440-5a42-b88e-fdbad15785af");
			public static readonly Guid SourceFile = new Guid("9aee18f0-6e28-5bac-8a87-264727a119d7");
			public static readonly Guid ConversionParameters = new Guid("fe2d809b-696e-5875-a4b8-f07bbe969fc2");
			public static readonly Guid ConvertedFiles = new Guid("f103941a-9ae6-5e5a-b67d-2fccd70d2e65");
			public static readonly Guid SaveFolder = new Guid("d3a4fae5-be6b-5ff3-af6a-c5414ceddead");
			public static readonly Guid InstanceConversionService = new Guid("e13b2197-4e9d-5991-a644-abb7fc4d184e");
		}

		internal ConversionTaskQueueReferenceObject(ConversionTaskQueueReference reference) : base(reference)
		{
		}

		public new ConversionTaskQueueType Class => (ConversionTaskQueueType)base.Class;

		/// <summary>
		/// Наименование.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// Статус конвертации (значение <see cref="ConversionStatusType"/>).
		/// </summary>
		public Int32Parameter Status => (Int32Parameter)this[FieldKeys.Status];

		/// <summary>
		/// Статус конвертации.
		/// </summary>
		public ConversionStatusType ConversionStatus
		{
			get => (ConversionStatusType)Status.GetInt32();
			set => Status.Value = (int)value;
		}

		protected override string ToStringBase()
		{
			return Name.Value;
		}
	}

	/// <summary>
	/// Справочник "Очередь задач конвертации": группы задач конвертации с их задачами.
	/// </summary>
	public class ConversionTaskQueueReference : SpecialReference<ConversionTaskQueueReferenceObject>
	{
		/// <summary>
		/// Идентификатор справочника (name-based identifier of this build).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("320c2103-563b-5659-a7cc-30dd7d3c1845");

		public class Factory : SpecialReferenceFactory<ConversionTaskQueueReference, ConversionTaskQueueTypes>
		{
			internal Factory()
			{
			}

			public override ConversionTaskQueueReference CreateReference(ParameterGroup masterGroup)
			{
				return new ConversionTaskQueueReference(masterGroup);
			}

			public override ConversionTaskQueueTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ConversionTaskQueueTypes(masterGroup);
			}
		}

		public ConversionTaskQueueReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ConversionTaskQueueReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ConversionTaskQueueTypes Classes => (ConversionTaskQueueTypes)base.Classes;

		protected override ConversionTaskQueueReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (classObject is not ConversionTaskQueueType type)
				return null;

			if (type.IsTaskGroup)
				return new TaskGroupReferenceObject(this);

			if (type.IsSecondaryRepresentationTask)
				return new SecondaryRepresentationTaskReferenceObject(this);

			if (type.IsConversionTask)
				return new ConversionTaskReferenceObject(this);

			return null;
		}

		/// <summary>
		/// Добавляет группу задач конвертации.
		/// </summary>
		/// <param name="name">Наименование группы.</param>
		/// <param name="saveFolder">Папка, в которую следует сохранять файлы конвертации.</param>
		/// <param name="instanceConversionService">Экземпляр приложения, осуществляющий конвертацию (null - любой).</param>
		/// <returns>Сохранённая группа задач в очереди.</returns>
		public TaskGroupReferenceObject AddTaskGroup(string name, FolderObject saveFolder, ReferenceObject instanceConversionService)
		{
			var taskGroup = (TaskGroupReferenceObject)CreateReferenceObject(Classes.TaskGroup);
			taskGroup.Name.Value = name;
			taskGroup.ConversionStatus = ConversionStatusType.InQueue;
			taskGroup.SaveFolder = saveFolder;
			taskGroup.InstanceConversionService = instanceConversionService;
			taskGroup.EndChanges();

			return taskGroup;
		}

		/// <summary>
		/// Задачи группы, ожидающие конвертации, в порядке их постановки в очередь.
		/// </summary>
		public Queue<ConversionTaskReferenceObject> GetConversionTaskQueue(TaskGroupReferenceObject taskGroup)
		{
			return GetConversionTaskQueue(taskGroup, ConversionStatusType.InQueue, -1);
		}

		/// <summary>
		/// Не более maxCount задач группы, ожидающих конвертации (все при отрицательном maxCount).
		/// </summary>
		public Queue<ConversionTaskReferenceObject> GetConversionTaskQueue(TaskGroupReferenceObject taskGroup, int maxCount)
		{
			return GetConversionTaskQueue(taskGroup, ConversionStatusType.InQueue, maxCount);
		}

		/// <summary>
		/// Не более maxCount задач группы с указанным статусом (все при отрицательном maxCount), в порядке их постановки в очередь.
		/// </summary>
		public Queue<ConversionTaskReferenceObject> GetConversionTaskQueue(TaskGroupReferenceObject taskGroup, ConversionStatusType status, int maxCount)
		{
			if (taskGroup == null)
				throw new ArgumentNullException(nameof(taskGroup));

			taskGroup.Children.Reload();

			IEnumerable<ConversionTaskReferenceObject> tasks = taskGroup.Children
				.OfType<ConversionTaskReferenceObject>()
				.Where(task => task.ConversionStatus == status)
				.OrderBy(task => task.Id);

			if (maxCount >= 0)
				tasks = tasks.Take(maxCount);

			return new Queue<ConversionTaskReferenceObject>(tasks);
		}
	}
}
