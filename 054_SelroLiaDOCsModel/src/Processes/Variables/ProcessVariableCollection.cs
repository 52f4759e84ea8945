using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Variables
{
	/// <summary>
	/// Variables of a process: its own variables, the context they belong to (owner procedure,
	/// context procedure and state, the processes using them) and the collections of the related
	/// contexts (subprocedures and states that pass variables to and from this one).
	/// </summary>
	public class ProcessVariableCollection : VariableCollection
	{
		private readonly Dictionary<ProcessVariableCollectionContext, ProcessVariableCollection> _relatedCollections =
			new Dictionary<ProcessVariableCollectionContext, ProcessVariableCollection>();

		private bool _isChanged;

		public ProcessVariableCollection()
		{
		}

		public ProcessVariableCollection(ServerConnection connection)
			: base(connection)
		{
		}

		private ProcessVariableCollection(ProcessVariableCollection source)
			: base(source)
		{
			Context = source.Context?.Clone();
			MasterProcess = source.MasterProcess;
			DialogGuid = source.DialogGuid;
			BeginFormula = source.BeginFormula;
			EndFormula = source.EndFormula;
			CurrentLanguage = source.CurrentLanguage;
			IsChangedValues = source.IsChangedValues;
			_isChanged = source._isChanged;

			foreach (var related in source._relatedCollections)
				_relatedCollections.Add(related.Key.Clone(), new ProcessVariableCollection(related.Value));
		}

		/// <summary>
		/// Context of the collection; null until the process or procedure sets it.
		/// </summary>
		public ProcessVariableCollectionContext Context { get; set; }

		/// <summary>
		/// Top process of the hierarchy whose variables these are; Guid.Empty when not set.
		/// </summary>
		public Guid MasterProcess { get; set; }

		public Guid DialogGuid { get; set; }

		/// <summary>
		/// Formulas run when the start wizard begins editing the variables and when it finishes,
		/// as older procedure data kept them on the variables; the procedure's data moves them into
		/// wizard event handlers and clears them.
		/// </summary>
		public string BeginFormula { get; set; }

		public string EndFormula { get; set; }

		public Language CurrentLanguage { get; set; }

		/// <summary>
		/// Set when variables were added or removed (not when a value changed).
		/// </summary>
		public bool IsChanged => _isChanged;

		/// <summary>
		/// Set by the callers that change values of the variables.
		/// </summary>
		public bool IsChangedValues { get; set; }

		public bool IsEmpty => Count == 0 && _relatedCollections.Count == 0;

		/// <summary>
		/// True when the collection or one of its related collections holds a variable.
		/// </summary>
		public bool HaveChanges => Count > 0 || _relatedCollections.Values.Any(c => c.HaveChanges);

		public Dictionary<ProcessVariableCollectionContext, ProcessVariableCollection> RelatedCollections => _relatedCollections;

		public int RelatedCollectionsCount => _relatedCollections.Count;

		public IEnumerable<KeyValuePair<ProcessVariableCollectionContext, ProcessVariableCollection>> GetRelatedCollections()
		{
			return _relatedCollections;
		}

		public ProcessVariableCollection GetRelatedCollection(ProcessVariableCollectionContext context)
		{
			if (context == null)
				return null;

			return _relatedCollections.TryGetValue(context, out var collection) ? collection : null;
		}

		public ProcessVariableCollection GetRelatedCollection(ProcedureReferenceObject procedure)
		{
			return procedure == null ? null : GetRelatedCollection(new ProcessVariableCollectionContext(procedure));
		}

		public ProcessVariableCollection GetRelatedCollection(ProcessReferenceObject process)
		{
			return GetRelatedCollection(process?.StorageProcedure);
		}

		/// <summary>
		/// The collection of the related context whose context state is the given state.
		/// </summary>
		public ProcessVariableCollection GetRelatedCollection(StateObject state)
		{
			if (state == null)
				return null;

			return _relatedCollections.FirstOrDefault(r => r.Key.ContextStateID == state.Guid).Value;
		}

		/// <summary>
		/// The context the variables are written to: the collection's own context, or a context of
		/// no procedure when it has none.
		/// </summary>
		public ProcessVariableCollectionContext GetTargetContext()
		{
			return Context ?? new ProcessVariableCollectionContext();
		}

		/// <summary>
		/// The collection of the collection's own context: the collection itself while it has no
		/// related collections, else the related collection of its context (null when there is none).
		/// </summary>
		public ProcessVariableCollection GetMainRelatedCollection()
		{
			if (_relatedCollections.Count == 0)
				return this;

			return GetRelatedCollection(GetTargetContext());
		}

		/// <summary>
		/// The related collection of the procedure that runs the main collection's procedure.
		/// </summary>
		public ProcessVariableCollection GetParentVariables(ProcessVariableCollection mainVariables)
		{
			var parentProcedure = mainVariables?.Context?.ContextProcedureID ?? Guid.Empty;
			if (parentProcedure == Guid.Empty)
				return null;

			return _relatedCollections
				.Where(r => r.Value != mainVariables && r.Key.OwnerProcedureID == parentProcedure)
				.Select(r => r.Value)
				.FirstOrDefault();
		}

		/// <summary>
		/// A variable of the related collection whose context procedure or state is the given object.
		/// </summary>
		public ProcessVariable FindChild(string name, Guid objectGuid)
		{
			return _relatedCollections
				.Where(r => r.Key.ContextStateID == objectGuid || r.Key.ContextProcedureID == objectGuid)
				.Select(r => r.Value.Find(name) as ProcessVariable)
				.FirstOrDefault(v => v != null);
		}

		/// <summary>
		/// The variables the procedure sees: those of its related collection (of the given context
		/// when there is one), else the collection's own.
		/// </summary>
		public IEnumerable<ProcessVariable> GetDependedVariables(ProcedureReferenceObject ownerProcedure, ProcessVariableCollectionContext ownerProcedureContext)
		{
			var collection = GetRelatedCollection(ownerProcedureContext)
				?? GetRelatedCollection(ownerProcedure)
				?? this;

			return collection.OfType<ProcessVariable>();
		}

		/// <summary>
		/// The variables (and related collections) that differ from the original: new ones and
		/// those whose values are not equal.
		/// </summary>
		public ProcessVariableCollection GetChanges(ProcessVariableCollection original)
		{
			var changes = new ProcessVariableCollection(Connection)
			{
				Context = Context?.Clone(),
				MasterProcess = MasterProcess,
			};

			foreach (ProcessVariable variable in this.OfType<ProcessVariable>())
			{
				var originalVariable = original?.Find(variable.Name) as ProcessVariable;
				if (originalVariable == null || !variable.CompareValueForGetChanges(originalVariable))
					changes.Add(variable.Clone());
			}

			foreach (var related in _relatedCollections)
			{
				var relatedChanges = related.Value.GetChanges(original?.GetRelatedCollection(related.Key));
				if (relatedChanges.HaveChanges)
					changes._relatedCollections.Add(related.Key.Clone(), relatedChanges);
			}

			return changes;
		}

		/// <summary>
		/// Marks the changes as made by the process: it becomes the master process when there is
		/// none and is added to the processes using the context.
		/// </summary>
		public void SelectChanges(Guid processGuid)
		{
			if (MasterProcess == Guid.Empty)
				MasterProcess = processGuid;

			Context?.AddProcessUsing(processGuid);

			foreach (var related in _relatedCollections.Values)
				related.SelectChanges(processGuid);
		}

		/// <summary>
		/// Adds copies of the source's variables the collection lacks (as variables added to the
		/// procedure after its process started); the variables it has keep their values.
		/// </summary>
		public void Merge(ProcessVariableCollection source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));

			foreach (ProcessVariable variable in source.OfType<ProcessVariable>())
			{
				if (Find(variable.Name) == null)
				{
					Add(variable.Clone());
					_isChanged = true;
				}
			}
		}

		/// <summary>
		/// Writes the changes into the collection: values of the variables it has, copies of those
		/// it has not; related collections likewise.
		/// </summary>
		public void Update(ProcessVariableCollection changes)
		{
			if (changes == null)
				throw new ArgumentNullException(nameof(changes));

			foreach (ProcessVariable variable in changes.OfType<ProcessVariable>())
			{
				var existing = Find(variable.Name);
				if (existing != null)
				{
					existing.Value = variable.Value;
				}
				else
				{
					Add(variable.Clone());
					_isChanged = true;
				}
			}

			foreach (var related in changes._relatedCollections)
			{
				var collection = GetRelatedCollection(related.Key);
				if (collection != null)
					collection.Update(related.Value);
				else
					_relatedCollections.Add(related.Key.Clone(), new ProcessVariableCollection(related.Value));
			}

			IsChangedValues = true;
		}

		public void SetProcessUsing(Guid processGuid, ProcessVariableCollectionContext context)
		{
			if (Context == null)
				Context = context;

			Context.AddProcessUsing(processGuid);
		}

		public void ClearProcessUsing()
		{
			Context?.ProcessUsingList.Clear();
		}

		public void SetChanged(bool value)
		{
			_isChanged = value;
			IsChangedValues = value;

			foreach (var variable in this.OfType<ProcessVariable>())
				variable.SetChanged(value);
		}

		/// <summary>
		/// Called when the data the collection was read from is released: the collection no longer
		/// stands for stored data, so its change marks are dropped.
		/// </summary>
		public void SetIsNotActual()
		{
			SetChanged(false);
		}

		/// <summary>
		/// The variable of the name, or null.
		/// </summary>
		public ProcessVariable this[string variableName] => Find(variableName);

		/// <summary>
		/// The variable of the name, or null.
		/// </summary>
		public new ProcessVariable Find(string variableName)
		{
			return (ProcessVariable)base.Find(variableName);
		}

		public new ProcessVariableCollection Clone()
		{
			return new ProcessVariableCollection(this);
		}

		/// <summary>
		/// A copy of the variables and the context; the related contexts' collections are copied
		/// only when asked for.
		/// </summary>
		public ProcessVariableCollection Clone(bool withRelatedCollections)
		{
			var clone = new ProcessVariableCollection(this);
			if (!withRelatedCollections)
				clone._relatedCollections.Clear();

			return clone;
		}

		protected override VariableCollection CloneCore()
		{
			return new ProcessVariableCollection(this);
		}
	}
}
