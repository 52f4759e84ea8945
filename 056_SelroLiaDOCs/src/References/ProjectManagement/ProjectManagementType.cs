using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using static SelroLia.DOCs.References.ProjectManagement.ProjectManagementTypes;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Позволяет отследить тип уз справочника "Управление проектами" <seealso cref="ProjectElement"/>
	/// </summary>
	public class ProjectManagementType : ClassObject
	{
		/// <summary>
		/// Cache shared by LinkedType and GetLinkedTypeAsync. Only a non-null result is stored, so
		/// an unresolved type is looked up again on every call. Once set it is never cleared, so
		/// later changes to the attributes are not seen. There is no locking; concurrent callers
		/// may both resolve, and the last write wins.
		/// </summary>
		private ClassObject _linkedType;

		/// <summary>
		/// Наименование типа. Формируемое автоматически, на основе типов приявязанного справочника и приявязанного к нему типа. 
		/// Информация по автоформированию наименования находится <see cref="NameFormat"/>.
		/// Формат наименования генерируется как Наименование приявязанного объекта - Приявязанный тип.
		/// </summary>
		public static readonly string NameFormat = SelroLia.DOCs.Resources.Strings.Texts.ProjectManagementTypeNameFormat;

		/// <summary>
		/// Конструктор объекта типа задания
		/// </summary>
		/// <param name="owner">Справочник "Упарвление проектами", к которому относится тип</param>
		internal ProjectManagementType(ProjectManagementTypes owner) : base(owner)
		{ }

		/// <summary>
		/// Справочник с Типами уз задания, 
		///  содержащий данный Тип уз
		/// </summary>
		public new ProjectManagementTypes Classes => (ProjectManagementTypes)base.Classes;

		/// <summary>
		/// Объект является типом папки
		/// </summary>
		public bool IsProjectFolder => IsInherit(Keys.ProjectFolder);

		/// <summary>
		/// Объект является типом узла
		/// </summary>
		public bool IsProjectElement => IsInherit(Keys.ProjectElement);

		/// <summary>
		/// Объект является типом проекта
		/// </summary>
		public bool IsProject => IsInherit(Keys.Project);

		/// <summary>
		/// Объект является типом задания
		/// </summary>
		public bool IsTask => IsInherit(Keys.Task);

		/// <summary>
		/// Объект является типом точки контроля
		/// </summary>
		public bool IsControlPoint => IsInherit(Keys.ControlPoint);

		/// <summary>
		/// Объект является типом точки запуска
		/// </summary>
		internal bool IsLaunchPosition => IsInherit(Keys.LaunchPosition);

		/// <summary>
		/// Объект является типом точки производства
		/// </summary>
		internal bool IsManufacturePosition => IsInherit(Keys.ManufacturePosition);

		/// <summary>
		///  Объект является типом элемента изделия
		/// </summary>
		internal bool IsSubassembly => IsInherit(Keys.Subassembly);

		/// <summary>
		/// Delegates to the owning type collection, which holds the associated-parameter
		/// definitions for this type and the given element.
		/// </summary>
		public IEnumerable<AssociatedParameterInfo> GetAssociatedParameters(ProjectElement pe)
		{
			return Classes.GetAssociatedParameters(this, pe);
		}

		/// <summary>
		/// Привязанный тип
		/// </summary>
		public ClassObject LinkedType
		{
			get
			{
				// Skips the lookup once a type has been cached.
				if (_linkedType == null)
				{
					// Returns null without caching when there is no linked reference, no
					// LinkedType attribute, or the stored Guid is empty. The unboxing cast throws
					// if the attribute value is not a Guid.
					if (LinkedReference == null || Attributes.LinkedType == null || (Guid)Attributes.LinkedType.Value == Guid.Empty)
						return null;

					// Find may return null for an unknown Guid; that null is stored, but the outer
					// check retries it next time.
					_linkedType = LinkedReference.Classes.Find((Guid)Attributes.LinkedType.Value);
				}

				return _linkedType;
			}
		}

		/// <summary>
		/// Признак Используется наследование списка типов из справочника
		/// </summary>
		public bool UseInheritedTypes => (bool)Attributes.UseInheritedTypes.Value;

		/// <summary>
		/// Привязанный справочник
		/// </summary>
		public ReferenceInfo LinkedReference => LinkGroup?.SlaveGroup?.ReferenceGroup.ReferenceInfo;

		/// <summary>
		/// Связь с привязанным типом
		/// </summary>
		public ParameterGroup LinkGroup => Attributes.Link != null ? ParameterGroups.Find((Guid)Attributes.Link.Value) : null;

		/// <summary>
		/// Атрибуты класса
		/// </summary>
		public new TaskTypeAttributes Attributes => base.Attributes as TaskTypeAttributes;

		/// <summary>
		/// Объект является типом уз напрямую унаследованным от типа элемента проекта
		/// </summary>
		public bool IsPeDirectChild => Base != null && Base.Guid == Keys.ProjectElement;

		/// <summary>
		/// Объект является типом созданным на основе типа производного от типа элемента проекта
		/// </summary>
		public bool IsDerivedFromDirectPeChild => IsProjectElement && Guid != Keys.ProjectElement && !IsPeDirectChild;

		/// <summary>
		/// Асинхронно получает привязанный тип
		/// </summary>
		/// <param name="token">Токен отмены задачи</param>
		/// <returns></returns>
		public async ValueTask<ClassObject> GetLinkedTypeAsync(System.Threading.CancellationToken token = default)
		{
			// On a cache hit the ValueTask completes synchronously without awaiting anything; as
			// with any ValueTask, await the result only once.
			if (_linkedType == null)
			{
				// ConfigureAwait(false): the continuation may run on a pool thread, so code after
				// the await must not need the caller's synchronization context.
				ReferenceInfo linkedReference = await GetLinkedReferenceAsync(token).ConfigureAwait(false);

				// Same checks as the LinkedType getter, but the reference is resolved
				// asynchronously; nulls are not cached here either.
				if (linkedReference == null || Attributes.LinkedType == null || (Guid)Attributes.LinkedType.Value == Guid.Empty)
					return null;

				// Loads the class tree asynchronously instead of reading LinkedReference.Classes,
				// so it can be awaited and cancelled.
				ClassTree linkedClasses = await linkedReference.GetClassesAsync(token).ConfigureAwait(false);

				_linkedType = linkedClasses.Find((Guid)Attributes.LinkedType.Value);
			}

			return _linkedType;
		}

		/// <summary>
		/// Асинхронно получает привязанный справочник
		/// </summary>
		/// <param name="token">Токен отмены задачи</param>
		/// <returns></returns>
		public async ValueTask<ReferenceInfo> GetLinkedReferenceAsync(System.Threading.CancellationToken token = default)
		{
			// LinkGroup is computed anew on every read, and nothing from this method is cached;
			// each call repeats the group lookup and both awaits.
			if (LinkGroup == null)
				return null;

			ParameterGroup slaveGroup = await LinkGroup.GetSlaveGroupAsync(token).ConfigureAwait(false);

			// A link group whose slave group cannot be resolved yields null, not an exception.
			if (slaveGroup == null)
				return null;

			ReferenceInfo linkedReference = await slaveGroup.ReferenceGroup.GetReferenceInfoAsync(token).ConfigureAwait(false);

			return linkedReference;
		}
	}
}
