namespace SelroLia.DOCs.References.ProjectResources
{
	using System;

	using Model;
	using Model.Classes;
	using Model.References;
	using Model.Structure;

	/// <summary>
	/// Изменение объекта справочника <see cref="ProjectResourcesReferenceObject"/>.
	/// </summary>
	public class ProjectResourcesReferenceObjectChangedArgs : Model.Types.ObjectChangedArgs
	{
		/// <summary>
		/// Объект справочника
		/// </summary>
		public ProjectResourcesReferenceObject Resource { get; internal set; }
	}

	/// <summary>
	/// Ссылка на справочник «Ресурсы проекта».
	/// </summary>
	public class ProjectResourcesReference : SpecialReference<ProjectResourcesReferenceObject>
	{
		/// <summary>
		/// Вызывается при изменении объекта справочника.
		/// </summary>
		public event Action<ProjectResourcesReferenceObjectChangedArgs> ResourceChanged;

		/// <summary>
		/// Вызывает событие <see cref="ResourceChanged"/>.
		/// </summary>
		/// <param name="args">Аргументы.</param>
		internal void RaiseResourceChanged(ProjectResourcesReferenceObjectChangedArgs args)
		{
			// The event is raised only when there are subscribers.
			this.ResourceChanged?.Invoke(args);
		}

		/// <inheritdoc/>
		protected override bool ValidateNewComplexHierarchyLinkCore(ReferenceObject parentObject,
			ReferenceObject childObject, ClassObject childClass, bool throwOnError)
		{
			// Between expendable resources, the unit compatibility rule overrides the base
			// validation, and a mismatch returns false even when throwOnError is set.
			var parent = parentObject as ExpendableResourcesReferenceObject;
			var child = childObject as ExpendableResourcesReferenceObject;
			if (parent != null && child != null)
			{
				return ExpendableResourcesReferenceObject.AllowHierarhyLink(parent, child);
			}

			return base.ValidateNewComplexHierarchyLinkCore(parentObject, childObject, childClass, throwOnError);
		}

		/// <summary>
		/// Id справочника «Ресурсы проекта»
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("fe80ab68-01e1-4a95-96cf-602ec877ff19");

		/// <summary>
		/// Фабрика для создания справочника «Ресурсы проекта»
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProjectResourcesReference, ProjectResourcesTypes>
		{
			/// <inheritdoc/>
			public override void LoadRequiredParameters(LoadSettings settings, bool oneToOneLink)
			{
				base.LoadRequiredParameters(settings, oneToOneLink);
				// Besides the required parameters, the calendar-changes link is checked as well.
				// The false argument's meaning depends on LoadSettings.CheckLink, which is not
				// defined here.
				settings.CheckLink(ProjectResourcesReferenceObject.RelationKeys.CalendarChanges, false);
			}

			internal Factory()
			{ }

			/// <inheritdoc/>
			public override ProjectResourcesReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProjectResourcesReference(masterGroup);
			}

			/// <inheritdoc/>
			public override ProjectResourcesTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProjectResourcesTypes(masterGroup);
			}
		}

		/// <summary>
		/// Создать ссылку на справочник «Ресурсы проекта»
		/// </summary>
		/// <param name="connection">Соединение с сервером</param>
		public ProjectResourcesReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private ProjectResourcesReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Классы объекта «Ресурсы проекта»
		/// </summary>
		public new ProjectResourcesTypes Classes => (ProjectResourcesTypes)base.Classes;

		/// <inheritdoc/>
		protected override ProjectResourcesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as ProjectResourcesType;
			if (type == null)
			{
				return null;
			}

			// The expendable check runs first, so a class that inherits both kinds is created as
			// expendable.
			if (type.IsExpendableResourcesReference)
			{
				return new ExpendableResourcesReferenceObject(this);
			}

			if (type.IsNonExpendableResourcesReference)
			{
				return new NonExpendableResourcesReferenceObject(this);
			}

			// Classes of neither kind get the base object, without unit checks or group logic.
			return new ProjectResourcesReferenceObject(this);
		}

		/// <inheritdoc/>
		protected override ComplexHierarchyLink CreateComplexHierarchyLink()
		{
			// Every hierarchy link in this reference has dates, which GetActualGroups relies on.
			return new ProjectResourcesHierarchyLink(this);
		}
	}
}
