using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Undo;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// The undo manager bound to this reference (UndoManager.SetReference); objects of the
		/// reference record their undo actions in it.
		/// </summary>
		internal UndoManager UndoManager { get; set; }

		/// <summary>
		/// Whether a change event would reach a handler of this reference; the event arguments
		/// decide which group event they stand for.
		/// </summary>
		internal bool CanRaiseObjectChanged(ObjectChangedEventArgs args)
		{
			return args != null && args.CanRaiseObjectChanged(this);
		}

		/// <summary>
		/// Происходит при изменении объекта или связи иерархии справочника, до обработчиков события
		/// параметрической группы.
		/// </summary>
		public event EventHandler<ObjectChangedEventArgs> ObjectChanged;

		/// <summary>
		/// Dispatches a change of an object or a hierarchy link of this reference to the handlers of
		/// the group event the arguments stand for.
		/// </summary>
		internal void RaiseObjectChanged(ObjectChangedEventArgs args)
		{
			if (args == null)
				return;

			ObjectChanged?.Invoke(this, args);

			if (args.CanRaiseObjectChanged(this))
				args.RaiseObjectChanged(this);
		}

		internal bool CanRaiseEvent(ParameterGroupEvent groupEvent, ObjectChangedEventArgs args)
		{
			var eventHandlers = ParameterGroup.EventHandlers;

			return eventHandlers != null && eventHandlers.CanRaiseEvent(groupEvent, CreateEventContext(args));
		}

		internal void RaiseEvent(ParameterGroupEvent groupEvent, ObjectChangedEventArgs args)
		{
			ParameterGroup.EventHandlers?.RaiseEvent(groupEvent, CreateEventContext(args), this);
		}

		/// <summary>
		/// The access filter of this reference instance, added to every load of its objects for
		/// users other than the system and administrators; null when there is none. With clone the
		/// caller gets a copy of its own.
		/// </summary>
		internal SelroLia.DOCs.Model.Search.Filter GetAccessFilterInternal(bool clone = true)
		{
			return clone ? _accessFilter?.Clone() : _accessFilter;
		}

		/// <summary>
		/// Sets the configuration settings this reference works with until the returned scope is
		/// disposed; disposing puts the previous settings back. Null settings make the reference
		/// use its master's or the connection's settings meanwhile.
		/// </summary>
		public IDisposable ChangeAndHoldConfigurationSettings(ConfigurationSettings configurationSettings)
		{
			return new ConfigurationSettingsHolder(this, LoadSettings.UseConfigurationSettings, configurationSettings, ConfigurationSettingsLinkGroup);
		}

		/// <summary>
		/// Works with the configuration settings the filter's terms carry until the returned scope
		/// is disposed; a filter without such terms leaves the settings as they are.
		/// </summary>
		public IDisposable ChangeAndHoldConfigurationSettings(SelroLia.DOCs.Model.Search.Filter filter)
		{
			return ChangeAndHoldConfigurationSettings(filter?.GetConfigurationSettings() ?? SpecialConfigurationSettings);
		}

		/// <summary>
		/// Loads the objects of this reference without configuration settings until the returned
		/// scope is disposed.
		/// </summary>
		public IDisposable ClearAndHoldUseConfigurationSettings()
		{
			return new ConfigurationSettingsHolder(this, false, SpecialConfigurationSettings, ConfigurationSettingsLinkGroup);
		}

		/// <summary>
		/// Whether the current user may edit objects in the active structure type: references
		/// without structure types allow it; otherwise the structure type must be applied, active
		/// and editable by the user (NoRightsToEditCurrentStructure is thrown when not and
		/// <paramref name="throwOnError"/> is set).
		/// </summary>
		public bool UserHasAccessToEditObjectsInCurrentStructureType(bool throwOnError = true)
		{
			return ValidateNewComplexHierarchyLinkBase(null, throwOnError);
		}

		/// <summary>
		/// The settings an object of this reference is loaded whole with: the reference's load
		/// settings with the binary parameters.
		/// </summary>
		internal LoadSettings GetLoadObjectSettings()
		{
			var loadSettings = LoadSettings.Clone();
			loadSettings.LoadBinaryParameters = true;

			return loadSettings;
		}

		/// <summary>
		/// Whether an object of the class with the given parameter values would break no unique
		/// index of this reference; when it would, <paramref name="existingObject"/> is the object
		/// it clashes with.
		/// </summary>
		internal bool CanCreateUniqueObject(ClassObject classObject, IDictionary<Guid, object> values, out ReferenceObject existingObject)
		{
			return ReferenceCheckUnique.CanCreateUniqueObject(this, classObject, values, out existingObject);
		}

		/// <summary>
		/// Puts the object at the given order among its siblings.
		/// </summary>
		internal void SetObjectsOrder(ReferenceObject referenceObject, int order)
		{
			SetObjectsOrder(new[] { referenceObject }, order);
		}

		/// <summary>
		/// Puts the objects one after another in the given sequence, from the first place any of
		/// them holds now.
		/// </summary>
		internal void SetObjectsOrder(IEnumerable<ReferenceObject> objects)
		{
			ReferenceObject[] list = objects.Where(o => o != null).ToArray();
			if (list.Length == 0)
				return;

			SetObjectsOrder(list, list.Min(o => o._baseObject.ObjectInfo.Order));
		}

		/// <summary>
		/// Puts the objects one after another from the given order (the server moves them and
		/// renumbers their siblings); every loaded object whose order changed raises its moved
		/// event, and an open undo block records the move.
		/// </summary>
		internal void SetObjectsOrder(IEnumerable<ReferenceObject> objects, int order)
		{
			ReferenceObject[] list = objects.Where(o => o != null).ToArray();
			if (list.Length == 0 || !ParameterGroup.SupportsOrder)
				return;

			int prevOrder = list[0]._baseObject.ObjectInfo.Order;

			List<SelroLia.DOCs.Data.NewObjectOrder> newOrders = Connection.Server.MoveReferenceObjects(Id, list.Select(o => o.Id).ToList(), order);
			if (newOrders == null)
				return;

			OnObjectOrderChanged(Cache.UpdateOrdersAndGetChanged(newOrders));

			var undoManager = UndoManager;
			if (undoManager != null && undoManager.BlockOpened && prevOrder != order)
				undoManager.AddUndoAction(new SetReferenceObjectOrderAction(list, prevOrder, order));
		}

		/// <summary>
		/// Takes the orders the server gave the siblings of removed objects.
		/// </summary>
		internal void UpdateOrders(SelroLia.DOCs.Data.DeleteOperationResult result)
		{
			if (result?.NewOrders != null)
				Cache.UpdateOrders(result.NewOrders);
		}

		/// <summary>
		/// Whether an object of the class may be created in this reference under the parent (from
		/// the prototype, when one is given): the reference is active, the class is not abstract,
		/// the root or the parent of this reference takes objects of the class, the parent still
		/// exists (<paramref name="parentObjectExists"/>, when the caller has checked it already),
		/// and the user may edit objects in the active structure type.
		/// </summary>
		protected virtual bool ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject, bool throwOnError, bool? parentObjectExists = null)
		{
			if (classObject == null)
				throw new ArgumentNullException(nameof(classObject));

			if (ParameterGroup.ActivityStatus != Structure.GroupActivityStatus.Normal)
			{
				if (throwOnError)
					throw new InvalidOperationException(Strings.Messages.NeedActivateReferenceBeforeCreateObjectError);

				return false;
			}

			if (ParameterGroup.SupportsClasses && classObject.IsAbstract)
			{
				if (throwOnError)
					throw new ArgumentException(string.Format(Strings.Messages.ClassObjectIsNotSupportedError, classObject), nameof(classObject));

				return false;
			}

			if (parentObject == null || parentObject.IsRoot)
			{
				if (ParameterGroup.HasHierarchy && ParameterGroup.SupportsClasses && !classObject.CanCreateInRoot)
				{
					if (throwOnError)
						throw new ArgumentException(string.Format(Strings.Messages.ObjectsOfCurrentClassCantBeRootError, classObject, ParameterGroup), nameof(parentObject));

					return false;
				}
			}
			else if (parentObject.Reference.ParameterGroup == ParameterGroup)
			{
				if (ParameterGroup.SupportsClasses && !parentObject.CanCreateChildObject(classObject))
				{
					if (throwOnError)
						throw new ObjectClassesNotCompatibleException(this, classObject, parentObject);

					return false;
				}

				bool exists = parentObjectExists
					?? (parentObject._baseObject.IsAdded || parentObject._baseObject.CheckExistence(CheckHierarchyWhenChanging));
				if (!exists)
				{
					if (throwOnError)
						throw new InvalidOperationException(string.Format(Strings.Messages.CreateObjectWithDeletedParentError, parentObject));

					return false;
				}
			}

			return UserHasAccessToEditObjectsInCurrentStructureType(throwOnError);
		}

		private static MacroContext CreateEventContext(ObjectChangedEventArgs args)
		{
			var hierarchyLink = args.HierarchyLink;

			return hierarchyLink != null
				? new MacroContext(hierarchyLink.ChildObject, hierarchyLink, args)
				: new MacroContext(args.Object, args);
		}
	}
}
