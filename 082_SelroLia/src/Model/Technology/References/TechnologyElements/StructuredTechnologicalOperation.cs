/*
 * Models one operation of a structured technological process as typed accessors over parameter
 * values keyed by GUID and over link groups; each link accessor yields null when its group is
 * absent. A single production-unit link is read as workplace, area or shop by checking its class
 * and walking parents. GetDataFromEquipment fills the operation from an equipment object, and
 * CreateEquipment builds equipment rows from a filter string, a filter or a catalog object.
 * UpdateOrder renumbers auto-numbered operations, renumbering each process once per packet set.
 * Explicit interface members expose the operation to ITechnologicalOperationParametersProvider,
 * mostly by forwarding to the public members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Plugins.Technology;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.Instructions;
using SelroLia.DOCs.References.TechnologicalComputations;
using SelroLia.DOCs.Technology.References;
using SelroLia.Model.Technology.Common;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologicalEquipment;
using SelroLia.Model.Technology.References.TechnologyElements.OperationWorkers;
using SelroLia.Reporting;
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	using SelroLia.Technology.References;

	/// <summary>
	/// Список параметров, объявленных справочником "Технологические операции" (см. "Технологический процесс")
	/// </summary>
	public class StructuredTechnologicalOperation : TechnologyElement, ITechnologicalOperationParametersProvider, ITechnologicalOperation
	{
		#region Классы, структуры, перечисления

		/// <summary>
		/// GUID keys into ParameterValues for this operation's own parameters; each typed accessor
		/// below indexes with one of them and casts the entry it gets.
		/// </summary>
		public static class Fields
		{
			/// <summary>Код</summary>
			public static readonly Guid Code = new Guid("cd50087a-d82b-4f5a-ad68-fe8ce86c47da");

			/// <summary>Штучное время</summary>
			public static readonly Guid PieceTime = new Guid("4a8cbffc-5001-4149-baed-5277d34a60a4");

			/// <summary>Подготовительное время</summary>
			public static readonly Guid PrepTime = new Guid("879a0b1c-dffc-4e4b-a322-97f4b220394e");

			public static readonly Guid Koid = new Guid("19828c30-1dcb-47c4-bf24-5a66f82e05c3");

			public static readonly Guid AlternativeEquipmentGroup = new Guid("2384fa1d-c263-4180-95fe-6adcaf8a531e");

			public static readonly Guid CAMProgramm = new Guid("3374f5b3-d61f-44bf-af18-9ebe8c69f19c");

			public static readonly Guid Cost = new Guid("60af7a23-3b44-4e51-90b0-630f85673b42");
		}

		/// <summary>
		/// Key of the one-to-many link group that OperationWorkersGroup looks up.
		/// </summary>
		public static class Relations
		{
			/// <summary>Исполнители</summary>
			public static readonly Guid OperationWorkers = new Guid("c8ebd75f-c5e0-43bf-93a8-267a58c15384");
		}

		#endregion Классы, структуры, перечисления

		/// <summary>
		/// Cache filled by GetSteps; it stays null until the first load and is replaced on every
		/// reload.
		/// </summary>
		private List<StructuredTechnologicalStep> _steps;

		/// <summary>
		/// Backing delegate for the explicit SketchChanged event; OnLinkChanged invokes it when the
		/// sketch link changes.
		/// </summary>
		private EventHandler _sketchChanged;

		public StructuredTechnologicalOperation(TechnologicalProcessReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Returns the cached list unless reload is true or nothing has been loaded yet. The
		/// interface Steps property passes true, so callers going through the interface always get
		/// a fresh load.
		/// </summary>
		public IEnumerable<StructuredTechnologicalStep> GetSteps(bool reload)
		{
			if (reload || _steps == null)
			{
				// The filter is disposed once loading finishes and keeps only objects whose class
				// inherits from the structured step class.
				using (var filterManager = new Filter(Reference.ParameterGroup))
				{
					filterManager.Terms.AddTerm(
						Reference.ParameterGroup.SystemParameters.Find(SystemParameterType.Class),
						ComparisonOperator.IsInheritFrom,
						Reference.Classes.StructuredTechnologicalStep);

					// RecursiveLoad(true) loads descendants below this operation, not just direct
					// children; OfType drops any loaded object that is not a
					// StructuredTechnologicalStep instance.
					_steps = this.Reference
						.CreateLoader(filterManager, this, null)
						.RecursiveLoad(true)
						.OfType<StructuredTechnologicalStep>()
						.ToList();
				}
			}

			return _steps;
		}

		/// <summary>
		/// For the instructions group, adding an object whose class does not inherit from the
		/// instruction type throws instead of returning false. Removals, where addObject is null,
		/// and all other groups go straight to the base check.
		/// </summary>
		public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			if (link.LinkGroup.Guid == TechnologyCommonGroups.Instructions)
			{
				if (addObject != null && !addObject.Class.IsInherit(InstructionTypes.Keys.Instruction))
					throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.TechnologyProcessRequiresInstructionType);
			}

			return base.CanChangeLink(link, addObject, removeObject);
		}

		/// <summary>
		/// Получает технологический процесс, которому принадлежит данная технологическая операция.
		/// </summary>
		public StructuredTechnologicalProcess Process
		{
			// Walks up the Parent chain to the nearest StructuredTechnologicalProcess and returns
			// null if there is none. If that process is in stand-alone changing mode and has
			// copies, the first copy is returned instead, so callers see the copy being edited.
			get
			{
				var parent = Parent;

				while (parent != null)
				{
					var process = parent as StructuredTechnologicalProcess;

					if (process != null)
					{
						if (process.StandAloneChanging && process.StandAloneCopies.Count > 0)
							return process.StandAloneCopies.FirstOrDefault() as StructuredTechnologicalProcess;

						return process;
					}

					parent = parent.Parent;
				}

				return null;
			}
		}

		/// <summary>
		/// Shop is derived from the single ProductionUnit link. Example: if the link points to
		/// workplace W, W's parent is area A and A's parent is shop S, then Workplace is W, Area is
		/// A and Shop is S. When Area is found, only its parent is tested; the link itself is
		/// tested only when there is no area.
		/// </summary>
		public ProductionUnit Shop
		{
			get
			{
				if (Area != null)
				{
					var shop = Area.Parent;

					if (shop is ProductionUnit shopUnit && shopUnit.Class.IsShop)
						return (ProductionUnit)shop;
				}
				else if (ProductionUnit != null)
				{
					if (ProductionUnit.Class.IsShop)
						return (ProductionUnit)ProductionUnit;
				}

				return null;
			}
			// Only null or a shop-class unit is stored; any other value is silently ignored.
			// Storing a shop replaces the whole link, so Workplace and Area then read null.
			set
			{
				if (value == null || value.Class.IsShop)
					ProductionUnit = value;
			}
		}

		/// <summary>
		/// If a workplace is linked, the area is that workplace's parent when it has the area
		/// class. Otherwise the linked unit itself counts as the area when it has that class.
		/// </summary>
		public ProductionUnit Area
		{
			get
			{
				var workplace = Workplace;

				if (workplace != null)
				{
					var area = workplace.Parent;

					if (area is ProductionUnit areaUnit && areaUnit.Class.IsArea)
						return (ProductionUnit)area;
				}
				else
				{
					var unit = ProductionUnit;

					if (unit != null && unit.Class.IsArea)
						return (ProductionUnit)unit;
				}

				return null;
			}
			set
			{
				if (value == null || value.Class.IsArea)
					ProductionUnit = value;
			}
		}

		/// <summary>
		/// Only the linked unit itself is tested, so a workplace counts only when it is linked
		/// directly.
		/// </summary>
		public ProductionUnit Workplace
		{
			get
			{
				var unit = ProductionUnit;

				if (unit != null && unit.Class.IsWorkplace)
					return unit as ProductionUnit;

				return null;
			}
			set
			{
				if (value == null || value.Class.IsWorkplace)
					ProductionUnit = value;
			}
		}

		/// <summary>
		/// Picks the first production unit of the equipment by precedence: workplace, then
		/// workcenter, area, shop, and finally any unit. When the equipment has none, the current
		/// link is left unchanged.
		/// </summary>
		public void GetDataFromEquipment(EquipmentObject equipment)
		{
			var workplace = equipment.ProductionUnits.OfType<ProductionUnit>().FirstOrDefault(pu => pu.Class.IsWorkplace);
			var workcenter = equipment.ProductionUnits.OfType<ProductionUnit>().FirstOrDefault(pu => pu.Class.IsWorkcenter);
			var area = equipment.ProductionUnits.OfType<ProductionUnit>().FirstOrDefault(pu => pu.Class.IsArea);
			var shop = equipment.ProductionUnits.OfType<ProductionUnit>().FirstOrDefault(pu => pu.Class.IsShop);
			var other = equipment.ProductionUnits.OfType<ProductionUnit>().FirstOrDefault();

			if (workplace != null)
				ProductionUnit = workplace;
			else if (workcenter != null)
				ProductionUnit = workcenter;
			else if (area != null)
				ProductionUnit = area;
			else if (shop != null)
				ProductionUnit = shop;
			else if (other != null)
				ProductionUnit = other;

			// Uses the current PieceTime, so piece time must be set before this call. Example: a
			// norm-hour cost of 600 and a piece time of 0.5 give a cost of 300.
			Cost.Value = equipment.NormHourCost * PieceTime.Value;

			// Looks up the operation type whose "Код" equals the equipment's operation code and
			// copies its code and name. If nothing matches, Code and Name keep their values.
			if (!string.IsNullOrEmpty(equipment.OperationCode))
			{
				var operations = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalOperationTypes).CreateReference();
				var operation = operations.FindOne(operations.ParameterGroup.Parameters.FindByName("Код"), equipment.OperationCode);

				if (operation != null)
				{
					Code.Value = (string)operation.GetObjectValue("Код", false).Value;
					Name.Value = (string)operation.GetObjectValue("Название", false).Value;
				}
			}

			// A new worker row is created on every call, so calling this twice adds two worker
			// rows; EndChanges below completes its edit.
			var operationWorker = OperationWorkers.CreateReferenceObject();
			operationWorker.Rank.Value = equipment.WorkerClass;
			operationWorker.AutoRange.Value = equipment.MechanizationRange;
			operationWorker.WorkConds.Value = equipment.WorkEnvironment;

			// The profession is found by its profession code; if none matches, the worker keeps no
			// profession link.
			var professions = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.Professions).CreateReference();
			var profession = professions.FindOne(professions.ParameterGroup.Parameters.FindByName("Код профессии"), equipment.ProfessionCode);

			if (profession != null)
				operationWorker.TPWorkerProfession = profession;

			operationWorker.EndChanges();

			// Each instruction linked to the equipment is added to this operation's instructions
			// group.
			foreach (ReferenceObject instruction in equipment.InstructionsLink.LinkReference.Objects)
				((OneToManyLink)InstructionsGroup).AddLinkedObject(instruction);
		}

		/// <summary>
		/// Получает уникальный код технологической операции.
		/// Неизменяемый параметр.
		/// </summary>
		public StringParameter Code => (StringParameter)ParameterValues[Fields.Code];

		/// <summary>
		/// Получает или задает порядок элемента в родительском технологическом процессе.
		/// Изменяемый параметр.
		/// </summary>
		public new StringParameter Order => (StringParameter)ParameterValues[FieldKeys.Order];

		/// <summary>
		/// Получает или задает тип нумерации для операции
		/// </summary>
		public new Int32Parameter NumberingType => (Int32Parameter)ParameterValues[FieldKeys.NumberingType];

		/// <summary>
		/// Получает или задает штучное время.
		/// Изменяемый параметр.
		/// </summary>
		public DoubleParameter PieceTime => (DoubleParameter)ParameterValues[Fields.PieceTime];

		/// <summary>
		/// Получает или задает подготовительное время.
		/// Изменяемый параметр.
		/// </summary>
		public DoubleParameter PrepTime => (DoubleParameter)ParameterValues[Fields.PrepTime];

		/// <summary>
		/// Получает или задает ценник технологической операции.
		/// Изменяемый параметр.
		/// </summary>
		public DoubleParameter Cost => (DoubleParameter)ParameterValues[Fields.Cost];

		/// <summary>
		/// Integer parameter exposed to the provider interface as an int.
		/// </summary>
		public Int32Parameter Koid => (Int32Parameter)ParameterValues[Fields.Koid];

		/// <summary>
		/// Guid parameter exposed through the provider interface under the same name.
		/// </summary>
		public GuidParameter AlternativeEquipmentGroup => (GuidParameter)ParameterValues[Fields.AlternativeEquipmentGroup];

		/// <summary>
		/// Exposed to the provider interface as NCProgram.
		/// </summary>
		public StringParameter CAMProgramm => (StringParameter)ParameterValues[Fields.CAMProgramm];

		/// <summary>
		/// The one link from which Shop, Area and Workplace are all derived. The getter returns
		/// null if the group is absent or the linked object is not a UserReferenceObject, and the
		/// setter does nothing when the group is absent.
		/// </summary>
		public UserReferenceObject ProductionUnit
		{
			get => ProductionUnitLink?.LinkedObject as UserReferenceObject;
			set => ProductionUnitLink?.SetLinkedObject(value);
		}

		/// <summary>
		/// The group is checked before indexing, so an operation class without this group yields
		/// null instead of indexing a missing group. The other link accessors below follow the same
		/// pattern.
		/// </summary>
		public OneToOneLink ProductionUnitLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(TechnologyCommonGroups.ProductionUnit) != null)
					return Links.ToOne[TechnologyCommonGroups.ProductionUnit];

				return null;
			}
		}

		/// <summary>
		/// Stored under the process-level group key for summed piece time units.
		/// </summary>
		public Unit PieceTimeUnit
		{
			get => PieceTimeUnitLink?.LinkedObject as Unit;
			set => PieceTimeUnitLink?.SetLinkedObject(value);
		}

		public OneToOneLink PieceTimeUnitLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.TPSumPieceTimeLinksUnit) != null)
					return Links.ToOne[SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.TPSumPieceTimeLinksUnit];

				return null;
			}
		}

		/// <summary>
		/// Stored under the process-level group key for summed preparation time units.
		/// </summary>
		public Unit PrepTimeUnit
		{
			get => PrepTimeUnitLink?.LinkedObject as Unit;
			set => PrepTimeUnitLink?.SetLinkedObject(value);
		}

		public OneToOneLink PrepTimeUnitLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.TPSumPrepTimeLinksUnit) != null)
					return Links.ToOne[SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.TPSumPrepTimeLinksUnit];

				return null;
			}
		}

		/// <summary>
		/// Read-only; the sketch receivers below wrap it in a lambda, so each use reads the link as
		/// it is at that moment.
		/// </summary>
		public FileObject SketchFile => SketchFileLink?.LinkedObject as FileObject;

		public OneToOneLink SketchFileLink
		{
			get
			{
				if (Links.ToOne.LinkGroups.Find(SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.SketchFile) != null)
					return Links.ToOne[SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups.SketchFile];

				return null;
			}
		}

		/// <summary>
		/// Equipment, material, worker, instruction and computation groups come from the
		/// one-to-many link collection and are null when the group is not defined.
		/// </summary>
		public OneToManyRelation EquipmentGroup
		{
			get
			{
				if (Links.ToMany.LinkGroups.Find(SelroLia.Technology.References.TechnologicalProcess.OneToManyGroups.TPEquipment) != null)
					return Links.ToMany[SelroLia.Technology.References.TechnologicalProcess.OneToManyGroups.TPEquipment];

				return null;
			}
		}

		public OneToManyRelation MaterialGroup
		{
			get
			{
				if (Links.ToMany.LinkGroups.Find(SelroLia.Technology.References.TechnologicalProcess.OneToManyGroups.TPMaterials) != null)
					return Links.ToMany[SelroLia.Technology.References.TechnologicalProcess.OneToManyGroups.TPMaterials];

				return null;
			}
		}

		public OneToManyRelation OperationWorkersGroup
		{
			get
			{
				if (Links.ToMany.LinkGroups.Find(Relations.OperationWorkers) != null)
					return Links.ToMany[Relations.OperationWorkers];

				return null;
			}
		}

		public OneToManyRelation InstructionsGroup
		{
			get
			{
				if (Links.ToMany.LinkGroups.Find(TechnologyCommonGroups.Instructions) != null)
					return Links.ToMany[TechnologyCommonGroups.Instructions];
				return null;
			}
		}

		public OneToManyRelation ComputationsGroup
		{
			get
			{
				if (Links.ToMany.LinkGroups.Find(TechnologyElementToManyTables.TechnologicalComputations) != null)
					return Links.ToMany[TechnologyElementToManyTables.TechnologicalComputations];

				return null;
			}
		}

		/// <summary>
		/// Null when the group is absent or its link reference is not of the expected reference
		/// type.
		/// </summary>
		public TechnologicalProcessMaterialReference Materials => MaterialGroup?.LinkReference as TechnologicalProcessMaterialReference;

		public TechnologicalProcessEquipmentReference Equipments => EquipmentGroup?.LinkReference as TechnologicalProcessEquipmentReference;

		public WorkersReference OperationWorkers => OperationWorkersGroup?.LinkReference as WorkersReference;

		public TechnologicalComputationsReference Computations => ComputationsGroup?.LinkReference as TechnologicalComputationsReference;

		/// <summary>
		/// Acts only on auto-numbered operations that belong to a process. Within a packet set, the
		/// first call collects the distinct processes of all auto-numbered operations in the set,
		/// renumbers them together and stores that dictionary on the set. Later calls for those
		/// processes return early.
		/// </summary>
		internal override void UpdateOrder()
		{
			var process = Process;

			if (process == null || NumberingType.Value != (int)NumerationTypes.NumerationType.Auto)
				return;

			var packetSet = PacketSet;

			if (packetSet != null)
			{
				// Example: a set holds three auto operations, two in process 10 and one in process
				// 20. The first call builds {10, 20} and renumbers both processes, and the other
				// two calls find their process in the dictionary and return.
				var dictionary = packetSet.GetContextProperty(nameof(StructuredTechnologicalOperation)) as Dictionary<int, StructuredTechnologicalProcess>;

				if (dictionary == null)
				{
					dictionary = new Dictionary<int, StructuredTechnologicalProcess>(packetSet.Count);

					foreach (var o in packetSet)
					{
						var operation = o as StructuredTechnologicalOperation;

						if (operation != null && operation.NumberingType.Value == (int)NumerationTypes.NumerationType.Auto)
						{
							var operationProcess = operation.Process;

							if (operationProcess != null)
							{
								var processId = operationProcess.Id;

								// Keying by process Id keeps each process once, however many of
								// its operations are in the set.
								if (!dictionary.ContainsKey(processId))
									dictionary.Add(processId, operationProcess);
							}
						}
					}

					// Start number, interval and length come from global parameters and are passed
					// through unchanged.
					TechnologyPlugin.UpdateOperationNumbers(dictionary.Values, GlobalParameters.OperationStartNumber, GlobalParameters.OperationInterval, GlobalParameters.OperationLength);
					packetSet.SetContextProperty(nameof(StructuredTechnologicalOperation), dictionary);

					return;
				}
				else if (dictionary.ContainsKey(process.Id))
				{
					return;
				}
			}

			// Reached with no packet set, or when this operation's process is not in the stored
			// dictionary; then only this process is renumbered.
			TechnologyPlugin.UpdateOperationNumbers(process, GlobalParameters.OperationStartNumber, GlobalParameters.OperationInterval, GlobalParameters.OperationLength);
		}

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			// The base handling runs first. The event fires only when the changed link is the
			// sketch link object itself.
			base.OnLinkChanged(link, addedObject, removedObject);

			if (link == SketchFileLink)
				_sketchChanged?.Invoke(this, null);
		}

		protected override bool OnSaving()
		{
			// After this switch the operation is no longer Auto, so UpdateOrder stops renumbering
			// it.
			if (!Version.IsEmpty)
			{
				// порядок нумерации элемента меняется с цифрового на текстовый, при чём порядок остаётся пустой
				if (NumberingType.Value == (int)NumerationTypes.NumerationType.Auto)
				{
					NumberingType.Value = (int)NumerationTypes.NumerationType.Manually;
					Order.Value = string.Empty;
				}
			}

			return base.OnSaving();
		}

		string ITechnologicalOperationParametersProvider.Order
		{
			get => Order;
			set
			{
				// Only an integer value triggers repositioning. Any other text is just stored by
				// the last line.
				if (int.TryParse(value, out int newOrder))
				{
					// Operations whose order is not an integer get the int.MinValue sentinel and
					// are excluded. The result is the operation with the greatest integer order
					// below the new one. Example: orders "5", "10", "abc" and "20" with a new
					// value "15" leave 5 and 10, so last is the operation with order 10.
					var last = Process.GetOperations(true).Select(op => new Tuple<int, StructuredTechnologicalOperation>(int.TryParse(op.Order.Value, out int parsedOrder) ? parsedOrder : int.MinValue, op))
						.Where(op => op.Item1 != int.MinValue && op.Item1 < newOrder).OrderBy(op => op.Item1).Select(op => op.Item2).LastOrDefault();

					// No operation has a smaller integer order, so the value is stored and the
					// method returns without repositioning.
					if (last == null)
					{
						Order.Value = value;
						return;
					}

					// The system order is set one past that operation's system order, placing this
					// operation right after it in the reference.
					int order = last.SystemFields.Order.Value + 1;

					// For a newly added object the current edit is ended and a new one opened
					// before SetObjectsOrder; Order.Value is then written in the new edit.
					if (IsAdded)
					{
						EndChanges();
						BeginChanges(false);
					}

					Reference.SetObjectsOrder(this, order);
				}

				Order.Value = value;
			}
		}

		string ITechnologicalOperationParametersProvider.Name
		{
			get => Name;
			set => Name.Value = value;
		}

		string ITechnologicalOperationParametersProvider.Code
		{
			get => Code;
			set => Code.Value = value;
		}

		/// <summary>
		/// Index is not stored: the getter returns an empty string and the setter throws
		/// NotSupportedException.
		/// </summary>
		string ITechnologicalOperationParametersProvider.Index
		{
			get => string.Empty;
			set => throw new NotSupportedException();
		}

		int ITechnologicalOperationParametersProvider.Koid
		{
			get => Koid;
			set => Koid.Value = value;
		}

		string ITechnologicalOperationParametersProvider.NCProgram
		{
			get => CAMProgramm;
			set => CAMProgramm.Value = value;
		}

		double ITechnologicalOperationParametersProvider.PieceTime
		{
			get => PieceTime;
			set => PieceTime.Value = value;
		}

		double ITechnologicalOperationParametersProvider.PrepTime
		{
			get => PrepTime;
			set => PrepTime.Value = value;
		}

		Guid ITechnologicalOperationParametersProvider.AlternativeEquipmentGroup
		{
			get => AlternativeEquipmentGroup;
			set => AlternativeEquipmentGroup.Value = value;
		}

		/// <summary>
		/// Returns Process, which may be the stand-alone copy rather than the ancestor itself.
		/// </summary>
		ITechnologicalProcessParametersProvider ITechnologicalOperationParametersProvider.TechnologicalProcess => Process;

		Unit ITechnologicalOperationParametersProvider.PrepTimeUnit
		{
			get => PrepTimeUnit;
			set => PrepTimeUnit = value;
		}

		Unit ITechnologicalOperationParametersProvider.PieceTimeUnit
		{
			get => PieceTimeUnit;
			set => PieceTimeUnit = value;
		}

		string ITechnologicalOperationParametersProvider.Version
		{
			get => Version;
			set => Version.Value = value;
		}

		FileObject ITechnologicalObjectSketchProvider.Sketch => SketchFile;

		/// <summary>
		/// Both receivers get a lambda instead of the file, so they resolve SketchFile when they
		/// use it.
		/// </summary>
		CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver => new CADObjectReceiver(() => SketchFile);

		CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver => new CADValuesReceiver(() => SketchFile);

		/// <summary>
		/// Passes reload = true, so each enumeration through the interface reloads the steps.
		/// </summary>
		IEnumerable<ITechnologicalStepParametersProvider> ITechnologicalOperationParametersProvider.Steps => GetSteps(true);

		IEnumerable<ITechnologicalEquipmentParametersProvider> ITechnologicalOperationParametersProvider.Equipments => Equipments.Objects;

		IEnumerable<ITechnologicalMaterialParametersProvider> ITechnologicalOperationParametersProvider.Materials => Materials.Objects;

		/// <summary>
		/// Linked objects that do not implement the instruction provider interface are skipped.
		/// </summary>
		IEnumerable<ITechnologicalInstructionParametersProvider> ITechnologicalOperationParametersProvider.Instructions => InstructionsGroup.Objects.OfType<ITechnologicalInstructionParametersProvider>();

		IEnumerable<ITechnologicalWorkerParametersProvider> ITechnologicalOperationParametersProvider.Workers => OperationWorkers.Objects;

		/// <summary>
		/// Yields zero or one element, because the operation has a single production-unit link.
		/// </summary>
		IEnumerable<UserReferenceObject> ITechnologicalOperationParametersProvider.ProductionUnits
		{
			get
			{
				var unit = ProductionUnit;

				if (unit != null)
				{
					return new[] { unit };
				}

				return Array.Empty<UserReferenceObject>();
			}
		}

		/// <summary>
		/// Shop, Area and Workplace setters go through the class-checked setters, so a unit of the
		/// wrong class is silently ignored.
		/// </summary>
		ProductionUnit ITechnologicalOperationParametersProvider.Shop
		{
			get => Shop;
			set => Shop = value;
		}

		ProductionUnit ITechnologicalOperationParametersProvider.Area
		{
			get => Area;
			set => Area = value;
		}

		ProductionUnit ITechnologicalOperationParametersProvider.Workplace
		{
			get => Workplace;
			set => Workplace = value;
		}

		string ITechnologicalOperation.Order => Order;

		/// <summary>
		/// String form of the Order parameter.
		/// </summary>
		public override string OperationOrder => Order.GetString();

		/// <summary>
		/// The prototype must be null or a StructuredTechnologicalStep; any other type throws
		/// before CreateElement is called with it as the prototype.
		/// </summary>
		ITechnologicalStepParametersProvider ITechnologicalOperationParametersProvider.CreateStep(ITechnologicalStepParametersProvider step)
		{
			if (step != null && !(step is StructuredTechnologicalStep))
				throw new InvalidOperationException("Incorrect prototype type.");

			return (ITechnologicalStepParametersProvider)CreateElement(Reference.Classes.StructuredTechnologicalStep, (StructuredTechnologicalStep)step);
		}

		ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(string searchFilter)
		{
			return CreateEquipment(searchFilter);
		}

		ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(Filter searchFilter)
		{
			return CreateEquipment(searchFilter);
		}

		ITechnologicalEquipmentParametersProvider ITechnologicalOperationParametersProvider.CreateEquipment(ReferenceObject stoEquipment)
		{
			return CreateEquipment(stoEquipment);
		}

		/// <summary>
		/// If this operation has its own applicability intervals it is the copy source; otherwise
		/// the intervals are copied from its process.
		/// </summary>
		protected override void CopyApplicability(ProductsApplicabilityReference productsApplicability, DesktopObject assemblyNode)
		{
			var obj = productsApplicability.GetIntervals(Guid).Any() ? (DesktopObject)this : Process;
			productsApplicability.CopyApplicability(obj, assemblyNode);
		}

		event EventHandler ITechnologicalObjectSketchProvider.SketchChanged
		{
			add { _sketchChanged += value; }
			remove { _sketchChanged -= value; }
		}

		/// <summary>
		/// Double dispatch, so the visitor's overload for this type handles it.
		/// </summary>
		public override void Accept(ITechnologicalObjectsVisitor visitor) => visitor.Visit(this);

		#region Приватные методы

		/// <summary>
		/// A blank string gives a null filter and so an equipment row with no catalog link. XML
		/// text is deserialized as a filter and any other text is parsed against the catalog
		/// description.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(string searchFilter)
		{
			var searchCatalog = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);

			Filter filter = null;
			if (!String.IsNullOrWhiteSpace(searchFilter))
				filter = CodeManager.IsXml(searchFilter) ? Filter.Deserialize(searchFilter, searchCatalog.Connection) : Filter.Parse(searchFilter, searchCatalog.Description);

			return CreateEquipment(filter);
		}

		/// <summary>
		/// Only the first match is used. With a null filter no search runs and the row is created
		/// unlinked.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(Filter searchFilter)
		{
			var searchCatalog = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment).CreateReference();
			var stoEquipment = searchFilter == null ? null : searchCatalog.Find(searchFilter).FirstOrDefault();

			return CreateEquipment(stoEquipment);
		}

		/// <summary>
		/// A new equipment row of the structured operation equipment class is created on every
		/// call. The catalog object is linked and its name copied into EquipStr only when it is a
		/// TechnologicalEquipmentReferenceObject; any other object is ignored.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(ReferenceObject stoEquipment)
		{
			var eq = Equipments.CreateReferenceObject(Equipments.Classes.StructuredTechnologicalOperationEquipmentClass);

			if (stoEquipment is TechnologicalEquipmentReferenceObject stoEquipmentCast)
			{
				eq.LinkedSTOObject = stoEquipmentCast;
				eq.EquipStr.Value = stoEquipmentCast.Name;
			}

			return eq;
		}

		#endregion Приватные методы
	}
}
