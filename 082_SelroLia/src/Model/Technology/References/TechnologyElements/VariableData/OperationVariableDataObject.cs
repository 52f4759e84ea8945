/*
 * Holds operation-level variable data that refers to process-level variable data and, through a
 * to-one link, to an assembly node in the process's technological structure.
 * VariableDataObjectParameters replaces the Name parameter with InheritedNameParameter. That
 * parameter keeps a TPVariableDataObject, stores it on the server as a Guid string and resolves it
 * back through the owning typical process. FindTPVariableDataObject follows the path from master
 * operation to typical process to that process's loaded variable data. CanChangeLink lets a node
 * be linked only if it lies in that object's technological structure and is an assembly or
 * technological node. OnLinkChanged then rebuilds the component set from the node's direct
 * children.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Parameters;

using Technology = SelroLia.Technology;

namespace SelroLia.Model.Technology.References.TechnologyElements.VariableData
{
	using SelroLia.Model.Technology.MachiningGroups;
	using SelroLia.Model.Technology.ProcessSheets;
	using SelroLia.Model.Technology.StandardTimeSet;

	#region OperationVariableDataObject
	public class OperationVariableDataObject : VariableDataReferenceObject
	{
		#region Параметры и связи объекта
		public static class OperationVariableDataRelations
		{
			/// <summary>
			/// Link group keys: the node Guid selects the to-one link to the assembly node, and the
			/// set Guid selects the one-to-many component table.
			/// </summary>
			public static readonly Guid OperationVariableDataNodeGuid = new Guid("4a5256bc-8f9c-460f-b77d-b0e05f09af61");
			public static readonly Guid OperationVariableDataSetGuid = new Guid("90d7fa68-9b76-47c9-968d-382f4d3beb43");
		}
		#endregion
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="OperationVariableDataObject"/>.
		/// </summary>
		/// <param name="reference">Справочник переменных данных.</param>
		internal OperationVariableDataObject(VariableDataReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Переменные данные
		/// </summary>
		public InheritedNameParameter Name
		{
			// The cast holds because CreateParameters installs VariableDataObjectParameters, which
			// creates an InheritedNameParameter for the Name key.
			get { return (InheritedNameParameter)this[FieldKeys.Name]; }
		}
		/// <summary>
		/// Состав сборочных единиц, для которых предназначены сборочные операции
		/// </summary>
		public OneToManyTable ComponentSet
		{
			get { return Links.ToMany.FirstOrDefault(l => l.LinkGroup.Guid == OperationVariableDataRelations.OperationVariableDataSetGuid) as OneToManyTable; }
		}
		/// <summary>
		/// Технологический состав
		/// </summary>
		public OneToOneLink TypicalAssemblyNodeLink
		{
			// The group is checked first, so a missing link group gives null instead of an indexer
			// lookup.
			get { return Links.ToOne.LinkGroups.Find(OperationVariableDataRelations.OperationVariableDataNodeGuid) == null ? null : Links.ToOne[OperationVariableDataRelations.OperationVariableDataNodeGuid]; }
		}
		/// <summary>
		/// Технологический состав
		/// </summary>
		public ReferenceObject TypicalAssemblyNode
		{
			get { return TypicalAssemblyNodeLink?.LinkedObject; }
			// When the link group is missing, the getter returns null and the setter does nothing.
			set { TypicalAssemblyNodeLink?.SetLinkedObject(value); }
		}

		#region Методы
		/// <inheritdoc />
		protected override ReferenceObjectParameters CreateParameters()
		{
			return new VariableDataObjectParameters(this);
		}

		public TPVariableDataObject FindTPVariableDataObject()
		{
			var operation = MasterObject as TypicalOperation;
			if (operation == null)
				return null;

			var process = operation.TypicalProcess;
			if (process == null)
				return null;

			process.VariableData.Objects.Load();
			// Matches by the Guid of the referenced process object; process entries with a null or
			// empty name never match, and an unset Name gives null.
			return process.VariableData.Objects.OfType<TPVariableDataObject>().FirstOrDefault(tpVariableData => !string.IsNullOrEmpty(tpVariableData.Name.Value) && Name.Value != null && Name.Value.SystemFields.Guid == tpVariableData.SystemFields.Guid);
		}

		/// <summary>
		/// Определяет - может ли объект объект быть указателем на сборочную единицу.
		/// </summary>
		/// <param name="referenceObject">Объект.</param>
		/// <returns><c>true</c> - может быть указателем на сборочную единицу, <c>false</c> - нет.</returns>
		public bool ValidateIsAssemblyNode(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
				throw new ArgumentNullException(nameof(referenceObject));

			var nomenclatureObj = referenceObject as NomenclatureReferenceObject;
			if (nomenclatureObj == null)
				return false;

			var isAssembly = false;

			// Either class check alone is enough, so a technological node that does not inherit
			// Assembly still returns true.
			if (nomenclatureObj.Class.IsInherit(NomenclatureTypes.Keys.Assembly))
				isAssembly = true;

			if (nomenclatureObj.Class.IsInherit(NomenclatureTypes.Keys.TechnologicalNode))
				isAssembly = true;

			return isAssembly;
		}

		public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			// The base result is only narrowed with AND below, so this override can forbid a
			// change but never allows one the base refuses.
			var result = base.CanChangeLink(link, addObject, removeObject);

			// Unlinking the node (null addObject) and changes to other links keep the base result
			// unchanged.
			if (link.LinkGroup.Guid == OperationVariableDataRelations.OperationVariableDataNodeGuid &&
				addObject != null)
			{
				var variableTpData = FindTPVariableDataObject();
				if (variableTpData == null)
					return false;

				var technologicalStructure = variableTpData.TechnologicalStructure;
				if (technologicalStructure == null ||
					!technologicalStructure.Class.IsTechnologicalStructureReferenceObject)
					return false;

				// A node that is not a nomenclature object, or is outside the structure, yields
				// null, and linking it is not allowed.
				var assemblyObj = FindAssemblyObjectInTechnologicalStructure(technologicalStructure.NomenclatureObject, addObject as NomenclatureReferenceObject);
				result &= assemblyObj != null && ValidateIsAssemblyNode(assemblyObj);
			}

			return result;
		}

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			if (link.LinkGroup.Guid == OperationVariableDataRelations.OperationVariableDataNodeGuid)
			{
				// The component set is cleared on every change of the node link, including
				// removal, so it never keeps rows from a previous node.
				ComponentSet.DeleteAll();

				if (addedObject == null)
					return;

				var variableTpData = FindTPVariableDataObject();
				if (variableTpData == null)
					return;

				var technologicalStructure = variableTpData.TechnologicalStructure;

				if (technologicalStructure == null ||
					!technologicalStructure.Class.IsTechnologicalStructureReferenceObject)
					return;

				var assemblyObj = FindAssemblyObjectInTechnologicalStructure(technologicalStructure.NomenclatureObject, addedObject as NomenclatureReferenceObject);

				if (assemblyObj == null)
					throw new ArgumentException("Подключенный объект не найден в технологическом составе.");

				foreach (NomenclatureReferenceObject childObj in assemblyObj.Children)
				{
					var varDataReference = ComponentSet.LinkReference as TypicalAssemblyOperationSetReference;
					var objectsSet = varDataReference.CreateReferenceObject(varDataReference.ParameterGroup.Classes.Find(TypicalAssemblyOperationSetTypes.Keys.TypicalAssemblyComponent));

					objectsSet.Name.Value = childObj.Name;
					// The hierarchy amount is truncated by the int cast; for example, 2.7 becomes
					// 2.
					objectsSet.KI.Value = (int)(childObj.GetParentLink(assemblyObj) as NomenclatureHierarchyLink).Amount.Value;

					// The unit short name is looked up in the Units reference; if the unit is
					// empty or has no match, EV is left unset.
					var unit = (childObj.GetParentLink(assemblyObj) as NomenclatureHierarchyLink).Unit.Value;
					if (!String.IsNullOrEmpty(unit))
					{
						var unitReference = Reference.Connection.References.Units;
						var unitObject = unitReference.FindOne(unitReference.ParameterGroup.OneToOneParameters.Find(Unit.FieldKeys.ShortName), unit);
						if (unitObject != null)
							objectsSet.EV = unitObject;
					}

					objectsSet.DSE = childObj;

					// Each component row is committed separately, one per direct child of the
					// assembly node.
					objectsSet.EndChanges();
				}
			}
		}

		NomenclatureReferenceObject FindAssemblyObjectInTechnologicalStructure(NomenclatureReferenceObject structureObject, NomenclatureReferenceObject searchObject)
		{
			// Depth-first search that returns the first node equal to searchObject, checking a
			// parent before its children, or null if nothing matches.
			if(structureObject==searchObject)
				return structureObject;

			foreach (var childObject in structureObject.Children)
			{
				var resultObject = FindAssemblyObjectInTechnologicalStructure(childObject as NomenclatureReferenceObject, searchObject);
				if (resultObject != null)
					return resultObject;
			}

			return null;
		}
		#endregion
	}

	internal class VariableDataObjectParameters : ReferenceObjectParameters
	{
		/// <summary>
		/// Swaps in a custom parameter only for the Name key; all other parameters come from the
		/// base collection.
		/// </summary>
		public VariableDataObjectParameters(VariableDataReferenceObject owner)
			: base(owner)
		{
		}

		protected override Parameter CreateParameter(DOCs.Model.Structure.ParameterInfo info)
		{
			if (info.Guid == VariableDataReferenceObject.FieldKeys.Name)
				return new InheritedNameParameter(this, info);

			return base.CreateParameter(info);
		}
	}
	#endregion
	#region InheritedNameParameter
	/// <summary>
	/// Name parameter whose value is a process-level variable data object rather than plain text;
	/// its text form is that object's name.
	/// </summary>
	public class InheritedNameParameter : Parameter<TPVariableDataObject>
	{
		internal InheritedNameParameter(ParameterCollection owner, DOCs.Model.Structure.ParameterInfo parameterInfo) : base(owner, parameterInfo) { }

		ReferenceObject OwnerObject { get { return ((ReferenceObjectParameters)Owner).Object; } }

		public override bool IsReadOnly
		{
			// Editable only while the owning object is newly added, so the referenced process
			// object can be chosen only when an entry is created.
			get { return !OwnerObject.IsAdded || Owner.IsReadOnly(ParameterInfo); }
		}

		protected override void SetValue(object value)
		{
			var oldValue = _value;

			if(value == null)
			{
				// Clearing always marks the parameter modified, even when it was already null.
				_value = null;
				SetModified(oldValue);
				return;
			}

			var tpVariableDataObject = value as TPVariableDataObject;

			if (tpVariableDataObject == null)
				throw new ArgumentException(nameof(value));

			// Assigning the same object again leaves the modified state untouched.
			if (_value != tpVariableDataObject)
			{
				_value = tpVariableDataObject;
				SetModified(oldValue);
			}
		}

		protected override object GetServerValue()
		{
			// The server form is the referenced object's Guid as a string, or an empty string when
			// unset.
			return _value == null ? String.Empty : _value.SystemFields.Guid.ToString();
		}

		protected override void SetServerValue(object value)
		{
			Guid guid;
			// A string that does not parse as a Guid leaves the current value as it is.
			if (Guid.TryParse((string)value, out guid))
			{
				TypicalProcess process = null;
				var varDataClass = OwnerObject.Class as VariableDataType;

				// Operation entries find the process through their master operation, and step
				// entries through the step's operation; only a TypicalProcess is searched.
				if (varDataClass.IsOperationVariableData)
				{
					var operation = OwnerObject.MasterObject as StructuredTechnologicalOperation;
					if (operation != null)
						process = operation.Process as TypicalProcess;
				}
				else if(varDataClass.IsStepVariableData)
				{
					var step = OwnerObject.MasterObject as StructuredTechnologicalStep;
					if (step != null)
						process = step.Operation.Process as TypicalProcess;
				}

				if (process != null)
				{
					// The process's variable data is reloaded before the Guid search; if nothing
					// matches, the value becomes null.
					process.VariableData.Objects.Reload();
					_value = process.VariableData.Objects.FirstOrDefault(o => o.SystemFields.Guid == guid) as TPVariableDataObject;
				}
			}
		}

		protected override object GetValue()
		{
			// Yields the name text, or an empty string when no process object is set.
			return GetString();
		}

		public override string GetString()
		{
			return _value == null ? String.Empty : _value.Name;
		}

		public override Guid GetGuid()
		{
			// Returns Guid.Empty when no process object is set.
			return _value == null ? Guid.Empty : _value.SystemFields.Guid;
		}

		public override string ToString()
		{
			return GetString();
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}
	}
	#endregion
}
