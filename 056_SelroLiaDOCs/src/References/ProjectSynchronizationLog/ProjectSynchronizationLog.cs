using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.References.ProjectSynchronizationLog
{
	#region ProjectSynchronizationLog

	/// <summary>
	/// Объект справочника «Лог синхронизации проекта»
	/// </summary>
	public class ProjectSynchronizationLogObject : SpecialReferenceObject<ProjectSynchronizationLogReference>
	{
		/// <summary>
		/// Ключи параметров объекта справочника «Лог синхронизации проекта»
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Имя
			/// </summary>
			public static readonly Guid Name = new Guid("70898b4c-707e-4ea7-8008-840f81db7880");

			/// <summary>
			/// От задачи
			/// </summary>
			public static readonly Guid FromTask = new Guid("0c1715b0-1334-46b3-9bb4-0279bed9482a");

			/// <summary>
			/// К задаче
			/// </summary>
			public static readonly Guid ToTask = new Guid("0f61fdb8-5bbd-432b-83dd-c68bd276766c");

			/// <summary>
			/// От задачи в проекте
			/// </summary>
			public static readonly Guid FromProject = new Guid("877fcb5d-1088-4417-9ec8-8f4b586e5c0e");

			/// <summary>
			/// К задаче в проекте
			/// </summary>
			public static readonly Guid ToProject = new Guid("ffaad2ea-f18f-4302-aa9a-f90e8f387a0e");

			/// <summary>
			/// Комментарий
			/// </summary>
			public static readonly Guid Comment = new Guid("a0f2ea1e-b86e-4754-b1b8-c4c21d366f1d");
		}

		/// <summary>
		/// Objects are created only through the reference, which picks this type in
		/// CreateReferenceObjectForClass.
		/// </summary>
		internal ProjectSynchronizationLogObject(ProjectSynchronizationLogReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// Класс
		/// </summary>
		public new ProjectSynchronizationLogType Class => (ProjectSynchronizationLogType)base.Class;

		/// <summary>
		/// Имя
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		/// <summary>
		/// От задачи
		/// </summary>
		public GuidParameter FromTask => (GuidParameter)this[FieldKeys.FromTask];

		/// <summary>
		/// К задаче
		/// </summary>
		public GuidParameter ToTask => (GuidParameter)this[FieldKeys.ToTask];

		/// <summary>
		/// От задачи в проекте
		/// </summary>
		public GuidParameter FromProject => (GuidParameter)this[FieldKeys.FromProject];

		/// <summary>
		/// К задаче в проекте
		/// </summary>
		public GuidParameter ToProject => (GuidParameter)this[FieldKeys.ToProject];

		/// <summary>
		/// Комментарий
		/// </summary>
		public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];
	}

	/// <summary>
	/// Ссылка на справочник «Лог синхронизации проекта»
	/// </summary>
	public class ProjectSynchronizationLogReference : SpecialReference<ProjectSynchronizationLogObject>
	{
		/// <summary>
		/// Id справочника «Лог синхронизации проекта»
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("df54c55b-6381-40a4-9122-bf5a2a03e97f");

		/// <summary>
		/// Фабрика для создания справочника «Лог синхронизации проекта»
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProjectSynchronizationLogReference, ProjectSynchronizationLogTypes>
		{
			/// <summary>
			/// Internal so that only this assembly can register the factory that builds the
			/// reference and its class tree.
			/// </summary>
			internal Factory()
			{ }

			/// <inheritdoc/>
			public override ProjectSynchronizationLogReference CreateReference(ParameterGroup masterGroup)
			{
				// The master group comes from the framework and ties the reference to its
				// server-side description.
				return new ProjectSynchronizationLogReference(masterGroup);
			}

			/// <inheritdoc/>
			public override ProjectSynchronizationLogTypes CreateClassTree(ParameterGroup masterGroup)
			{
				// The class tree is built from the same master group as the reference, so the
				// class lookups in Classes resolve against it.
				return new ProjectSynchronizationLogTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создать объект справочника «Лог синхронизации проекта» по зависимости синхронизации
		/// </summary>
		/// <param name="name">Имя</param>
		/// <param name="dependency">Зависимость</param>
		/// <param name="fromSupervisor">Признак ведущей задачи</param>
		/// <returns>Созданный объект справочника «Лог синхронизации проекта»</returns>
		public ProjectSynchronizationLogObject CreateReferenceObject(string name, DependencyObject dependency,
			bool fromSupervisor)
		{
			// Only synchronization dependencies are logged; a null dependency or any other
			// dependency type returns null and creates nothing, so callers must handle a null
			// result.
			if (dependency == null || ((Model.Types.IDependency)dependency).Type != Model.Types.DependencyType.Synchronization)
				return null;

			// The new object is not saved here; the caller fills Comment if needed and saves it.
			var logObject = base.CreateReferenceObject(Classes.ProjectSynchronizationLogObject);
			// Name is stored as given, even when null.
			logObject.Name.Value = name;
			// fromSupervisor sets the direction: when true the master task is the source and the
			// slave the target; when false the two are swapped. The task and project fields must
			// be swapped together so each task stays paired with its own project.
			logObject.FromTask.Value = fromSupervisor ? dependency.MasterTask : dependency.SlaveTask;
			logObject.ToTask.Value = fromSupervisor ? dependency.SlaveTask : dependency.MasterTask;
			// Projects follow the same swap as the tasks above, so FromProject is always the
			// project of FromTask.
			logObject.FromProject.Value = fromSupervisor ? dependency.MasterProject : dependency.SlaveProject;
			logObject.ToProject.Value = fromSupervisor ? dependency.SlaveProject : dependency.MasterProject;

			return logObject;
		}

		/// <summary>
		/// Создать объект ссылки на справочник «Лог синхронизации проекта»
		/// </summary>
		/// <param name="name">Имя</param>
		/// <param name="task1">Задача</param>
		/// <param name="task2">Задача</param>
		/// <param name="fromSupervisor">Признак ведущей задачи</param>
		/// <returns>Созданный объект ссылки на справочник «Лог синхронизации проекта»</returns>
		public ProjectSynchronizationLogObject CreateReferenceObject(string name, ProjectElement task1,
			ProjectElement task2, bool fromSupervisor)
		{
			// Both tasks are needed because each side of the log entry is filled from one of them;
			// a null task returns null and creates nothing.
			if (task1 == null || task2 == null)
				return null;

			var logObject = base.CreateReferenceObject(Classes.ProjectSynchronizationLogObject);
			logObject.Name.Value = name;
			// When fromSupervisor is true, task1 is the source and task2 the target; when false
			// they are swapped. Each task's Project must be non-null, because the project Guids
			// are read from it.
			logObject.FromTask.Value = fromSupervisor ? task1.SystemFields.Guid : task2.SystemFields.Guid;
			logObject.ToTask.Value = fromSupervisor ? task2.SystemFields.Guid : task1.SystemFields.Guid;
			logObject.FromProject.Value = fromSupervisor ? task1.Project.SystemFields.Guid : task2.Project.SystemFields.Guid;
			logObject.ToProject.Value = fromSupervisor ? task2.Project.SystemFields.Guid : task1.Project.SystemFields.Guid;

			return logObject;
		}

		/// <summary>
		/// Создать ссылку на справочник «Лог синхронизации проекта»
		/// </summary>
		/// <param name="connection">Соединение с сервером</param>
		public ProjectSynchronizationLogReference(ServerConnection connection) : base(connection, ReferenceId)
		{ }

		/// <summary>
		/// Used only by the Factory when the reference is built from a master group instead of a
		/// server connection.
		/// </summary>
		private ProjectSynchronizationLogReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		/// <summary>
		/// Классы объекта «Лог синхронизации проекта»
		/// </summary>
		public new ProjectSynchronizationLogTypes Classes => (ProjectSynchronizationLogTypes)base.Classes;

		/// <inheritdoc/>
		protected override ProjectSynchronizationLogObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes from another tree return null, so no object is created for them.
			var type = classObject as ProjectSynchronizationLogType;
			if (type == null)
				return null;

			// Both branches build the same object type, so any class in this tree, known or
			// derived, gets a ProjectSynchronizationLogObject.
			if (type.IsProjectSynchronizationLogObject)
				return new ProjectSynchronizationLogObject(this);

			return new ProjectSynchronizationLogObject(this);
		}
	}

	#endregion

	#region ProjectSynchronizationLogType

	/// <summary>
	/// Класс, описывающий класс объекта справочника «Лог синхронизации проекта»
	/// </summary>
	public class ProjectSynchronizationLogType : ClassObject
	{
		/// <summary>
		/// Created only by ProjectSynchronizationLogTypes.CreateClassObject.
		/// </summary>
		internal ProjectSynchronizationLogType(ProjectSynchronizationLogTypes owner)
			: base(owner)
		{ }

		/// <summary>
		/// Классы объекта «Лог синхронизации проекта»
		/// </summary>
		public new ProjectSynchronizationLogTypes Classes => (ProjectSynchronizationLogTypes)base.Classes;

		/// <summary>
		/// Лог синхронизации проекта
		/// </summary>
		public bool IsProjectSynchronizationLogObject => IsInherit(ProjectSynchronizationLogTypes.Keys.ProjectSynchronizationLogObject);
	}

	#endregion


	#region ProjectSynchronizationLogTypes

	/// <summary>
	/// Класс, описывающий классы объекта справочника «Лог синхронизации проекта»
	/// </summary>
	public class ProjectSynchronizationLogTypes : SpecialClassTree<ProjectSynchronizationLogType>
	{
		/// <summary>
		/// Ключи известных классов объекта справочника «Лог синхронизации проекта»
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Лог синхронизации проекта
			/// </summary>
			public static readonly Guid ProjectSynchronizationLogObject = new Guid("6b56d1bd-fc32-41ae-95ac-0999bb36be7d");
		}

		/// <summary>
		/// The group is the reference's master group, passed in by the Factory.
		/// </summary>
		internal ProjectSynchronizationLogTypes(ParameterGroup group) : base(group)
		{ }

		/// <summary>
		/// Класс объекта «Лог синхронизации проекта»
		/// </summary>
		public ProjectSynchronizationLogType ProjectSynchronizationLogObject => Find(Keys.ProjectSynchronizationLogObject);

		/// <inheritdoc/>
		protected override ProjectSynchronizationLogType CreateClassObject(Guid classGuid)
		{
			// A single wrapper type serves every class Guid in this tree.
			return new ProjectSynchronizationLogType(this);
		}
	}

	#endregion
}
