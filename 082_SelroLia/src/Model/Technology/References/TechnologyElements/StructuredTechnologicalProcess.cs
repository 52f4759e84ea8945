/*
 * Wraps a technological-process reference object and exposes its parameters and links as typed
 * properties. It also answers the technology provider interfaces and creates child operations,
 * technological elements, parameters and equipment rows. Operations and technological elements are
 * read through cached loader objects that query the object's descendants recursively on first
 * enumeration. The operations are returned sorted by their position in the hierarchy. Moving the
 * process into one particular stage can switch automatic numbering to manual and then moves every
 * operation and step into that same stage. Assembly operations are built from the linked product
 * structure, child nodes first, skipping disallowed node types and nodes that already have an
 * operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Attributes;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Links.TableLink;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.CalcBeforeParameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.AttributeProviders;
using SelroLia.DOCs.References.ProductStructure;
using SelroLia.DOCs.References.TechnologicalComputations;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Technology.References;
using SelroLia.DOCs.Workgroup.Functions.PerformActions;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Technology;
using SelroLia.Technology.References;
using static SelroLia.Technology.References.TechnologicalProcess;
using static SelroLia.Technology.References.TechnologicalProcessEquipment;
using Interfaces = SelroLia.Model.Technology.Common.Interfaces;
using TechnologicalProcessOneToOne = SelroLia.Technology.References.TechnologicalProcess.OneToOneGroups;
using TechnologicalProcessOneToMany = SelroLia.Technology.References.TechnologicalProcess.OneToManyGroups;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class StructuredTechnologicalProcess : TechnologyElement,
		ITechnologicalProcessParametersProvider,
		ITechnologicalObjectParametersProvider,
		ITechnologicalObjectSketchProvider,
		IParametersOwnerParametersProvider,
		ISupportProducedProducts,
		Technology.Common.Interfaces.ITechnologicalProcess
	{
		#region Поля

		/// <summary>
		/// Backing delegate for the explicitly implemented SketchChanged event; OnLinkChanged
		/// raises it when the sketch file link changes.
		/// </summary>
		private EventHandler _sketchChanged;
		/// <summary>
		/// Cached operation loader; it is replaced when GetOperations is called with reload set or
		/// when none exists yet.
		/// </summary>
		private OperationsLoader _operationsLoader;
		/// <summary>
		/// Cached technological element loader, kept the same way as the operation loader.
		/// </summary>
		private TechnologicalElementsLoader _technologicalElementsLoader;

		#endregion

		#region Конструкторы

		public StructuredTechnologicalProcess(TechnologicalProcessReference reference)
			: base(reference)
		{
		}

		#endregion

		#region Методы

		/// <summary>
		/// Returns the loader object itself rather than a list, so no query runs until the result
		/// is enumerated. With reload set to false, callers share whatever the current loader last
		/// loaded.
		/// </summary>
		public IEnumerable<StructuredTechnologicalOperation> GetOperations(bool reload)
		{
			if (reload || _operationsLoader == null)
				_operationsLoader = new OperationsLoader(this);
			return _operationsLoader;
		}

		/// <summary>
		/// Same caching rule as GetOperations, except the loaded elements keep the recursive load
		/// order and are not sorted.
		/// </summary>
		public IEnumerable<StructureTechnologicalElement> GetTechnologicalElements(bool reload)
		{
			if (reload || _technologicalElementsLoader == null)
				_technologicalElementsLoader = new TechnologicalElementsLoader(this);
			return _technologicalElementsLoader;
		}

		/// <summary>
		/// With no linked product structure, nothing is created; otherwise the structure's
		/// nomenclature tree is walked recursively.
		/// </summary>
		public void CreateAssemblyOperations()
		{
			if (ProductStructure == null)
				return;

			CreateAssemblyOperations(ProductStructure.NomenclatureObject);
		}

		#endregion

		#region Переопределения

		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			// The handler is invoked with null event arguments, and only for the sketch file link;
			// base handling runs afterwards for every link.
			if (link == SketchFileLink)
			{
				_sketchChanged?.Invoke(this, null);
			}

			base.OnLinkChanged(link, addedObject, removedObject);
		}

		protected override void OnStageChanged(Stage oldStage)
		{
			base.OnStageChanged(oldStage);

			// The global flag is read once, before the loop, so all operations in this pass follow
			// the same setting.
			bool needChangeNumberingType = GlobalParameters.NeedChangeNumberingType;
			// Only a change into the stage identified by _storageStageGuid triggers the work
			// below; any other stage change does only the base handling.
			if (SystemFields.Stage != null && SystemFields.Stage.Guid == _storageStageGuid)
			{
				List<ReferenceObject> allReferenceObjects = new List<ReferenceObject>();
				var stage = Stage.Find(Reference.Connection, _storageStageGuid);

				// Uses the cached operation list and walks it from the highest Order value down.
				foreach (StructuredTechnologicalOperation operation in GetOperations(false).OrderByDescending(op => op.SystemFields.Order))
				{
					if (needChangeNumberingType)
					{
						// Only operations currently numbered Auto are switched to Manually; each
						// change is wrapped in its own BeginChanges/EndChanges pair.
						if (operation.NumberingType.GetInt32() == (int)NumerationTypes.NumerationType.Auto)
						{
							operation.BeginChanges(true);
							operation.NumberingType.Value = (int)NumerationTypes.NumerationType.Manually;
							operation.EndChanges();
						}

						// Auto-numbered steps of every operation are switched to Manually, even
						// when the operation itself was already manual.
						foreach (StructuredTechnologicalStep step in operation.GetSteps(false).Where(st => st.NumberingType.GetInt32() == (int)NumerationTypes.NumerationType.Auto).OrderByDescending(st => st.SystemFields.Order))
						{
							step.BeginChanges(true);
							step.NumberingType.Value = (int)NumerationTypes.NumerationType.Manually;
							step.EndChanges();
						}
					}

					// Steps are collected whether or not the numbering flag is set, so the stage
					// change below always covers them.
					allReferenceObjects.AddRange(operation.GetSteps(false));
				}
				// Operations are appended after all steps, and the whole list is moved to the
				// stage in one Change call.
				allReferenceObjects.AddRange(GetOperations(false));

				stage.Change(allReferenceObjects);
			}
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Null when the link group is absent, when nothing is linked, or when the linked object is
		/// not a StructuredTechnologicalProcess.
		/// </summary>
		public StructuredTechnologicalProcess CommonTechnologicalProcess => CommonTechnologicalProcessLink?.LinkedObject as StructuredTechnologicalProcess;

		/// <summary>
		/// Looks the group up first and returns null when this object's class lacks it, instead of
		/// indexing Links.ToOne with an unknown group. The other link and relation properties below
		/// follow the same pattern.
		/// </summary>
		public OneToOneLink CommonTechnologicalProcessLink
			=> Links.ToOne.LinkGroups.Find(TechnologicalProcessOneToOne.CommonTechnologicalProcess) != null ? Links.ToOne[TechnologicalProcessOneToOne.CommonTechnologicalProcess]
			: null;

		#region ControlRate

		/// <summary>
		/// Each typed parameter property indexes ParameterValues by a key and casts the result
		/// directly, so a parameter of another type throws InvalidCastException. Several property
		/// names differ from their keys, such as Denotation reading TPCode and TechnologicalOutput
		/// reading AddVol.
		/// </summary>
		public Int32Parameter ControlRate => (Int32Parameter)ParameterValues[TechnologicalProcessParameters.ControlRate];

		#endregion

		#region ApplyType

		public Int32Parameter ApplyType => (Int32Parameter)ParameterValues[TechnologicalProcessParameters.ApplyType];

		#endregion

		#region ControlGroup

		public StringParameter ControlGroup => (StringParameter)ParameterValues[TechnologicalProcessParameters.ControlGroup];

		#endregion

		#region ControlType

		public StringParameter ControlType => (StringParameter)ParameterValues[TechnologicalProcessParameters.ControlType];

		#endregion

		#region Denotation

		public StringParameter Denotation => (StringParameter)ParameterValues[TechnologicalProcessParameters.TPCode];

		#endregion

		#region SumPieceTime

		public DoubleParameter SumPieceTime => (DoubleParameter)ParameterValues[TechnologicalProcessParameters.SumPieceTime];

		#endregion

		#region Letter

		public StringParameter Letter => (StringParameter)ParameterValues[TechnologicalProcessParameters.Litera];

		#endregion

		#region DocPackageNum

		public StringParameter DocPackageNum => (StringParameter)ParameterValues[TechnologicalProcessParameters.DocPackageNum];

		#endregion

		#region RefPackageNum

		public StringParameter RefPackageNum => (StringParameter)ParameterValues[TechnologicalProcessParameters.RefPackageNum];

		#endregion

		#region SumPrepTime

		public DoubleParameter SumPrepTime => (DoubleParameter)ParameterValues[TechnologicalProcessParameters.SumPrepTime];

		#endregion

		#region AmountAtLaunch

		public Int32Parameter AmountAtLaunch => (Int32Parameter)ParameterValues[TechnologicalProcessParameters.AmountAtLaunch];

		#endregion

		#region DseMass

		public DoubleParameter DseMass => (DoubleParameter)ParameterValues[TechnologicalProcessParameters.DseMass];

		#endregion

		#region ToleranceGroup

		public Int32Parameter ToleranceGroup => (Int32Parameter)ParameterValues[TechnologicalProcessParameters.ToleranceGroup];

		#endregion

		#region UnspecifiedQuality

		public StringParameter UnspecifiedQuality => (StringParameter)ParameterValues[TechnologicalProcessParameters.Kvalitet];

		#endregion

		#region TechnologicalOutput

		public DoubleParameter TechnologicalOutput => (DoubleParameter)ParameterValues[TechnologicalProcessParameters.AddVol];

		#endregion

		#region OutputCoefficient

		public DoubleParameter OutputCoefficient => (DoubleParameter)ParameterValues[TechnologicalProcessParameters.OutKoef];

		#endregion

		#region IsActual

		public BooleanParameter IsActual => (BooleanParameter)ParameterValues[TechnologicalProcessParameters.IsActual];

		#endregion

		#region UnspecifiedRoughnessClass

		public StringParameter UnspecifiedRoughnessClass => (StringParameter)ParameterValues[TechnologicalProcessParameters.RoughnessClass];

		#endregion

		#region SumPieceTimeUnit

		/// <summary>
		/// Null when the unit link is missing or its linked object is not a Unit.
		/// </summary>
		public Unit SumPieceTimeUnit => SumPieceTimeUnitLink?.LinkedObject as Unit;

		#endregion

		#region SumPieceTimeUnitLink

		public OneToOneLink SumPieceTimeUnitLink
			=> Links.ToOne.LinkGroups.Find(TechnologicalProcessOneToOne.TPSumPieceTimeLinksUnit) != null ? Links.ToOne[TechnologicalProcessOneToOne.TPSumPieceTimeLinksUnit]
			: null;

		#endregion

		#region SumPrepTimeUnit

		public Unit SumPrepTimeUnit => SumPrepTimeUnitLink?.LinkedObject as Unit;

		#endregion

		#region SumPrepTimeUnitLink

		public OneToOneLink SumPrepTimeUnitLink
			=> Links.ToOne.LinkGroups.Find(TechnologicalProcessOneToOne.TPSumPrepTimeLinksUnit) != null ? Links.ToOne[TechnologicalProcessOneToOne.TPSumPrepTimeLinksUnit]
			: null;

		#endregion

		#region SketchFile

		/// <summary>
		/// Null when the sketch link group is absent, nothing is linked, or the linked object is
		/// not a FileObject.
		/// </summary>
		public FileObject SketchFile => SketchFileLink?.LinkedObject as FileObject;

		#endregion

		#region SketchFileLink

		public OneToOneLink SketchFileLink
			=> Links.ToOne.LinkGroups.Find(TechnologicalProcessOneToOne.SketchFile) != null ? Links.ToOne[TechnologicalProcessOneToOne.SketchFile]
			: null;

		#endregion

		#region ProductionUnit

		public OneToOneLink ProductionUnit => Links.ToOne.LinkGroups.Find(TechnologyCommonGroups.ProductionUnit) != null ? Links.ToOne[TechnologyCommonGroups.ProductionUnit] : null;

		#endregion

		#region ProductStructureLink

		public OneToOneLink ProductStructureLink
			=> Links.ToOne.LinkGroups.Find(TechnologicalProcessOneToOne.ProductStructure) != null ? Links.ToOne[TechnologicalProcessOneToOne.ProductStructure]
			: null;

		#endregion

		#region ProductStructure

		public ProductStructureReferenceObject ProductStructure => ProductStructureLink?.LinkedObject as ProductStructureReferenceObject;

		#endregion

		#region EquipmentGroup

		public OneToManyRelation EquipmentGroup => Links.ToMany.LinkGroups.Find(TechnologicalProcessOneToMany.TPEquipment) != null ? Links.ToMany[TechnologicalProcessOneToMany.TPEquipment] : null;

		#endregion

		#region MaterialGroup

		public OneToManyRelation MaterialGroup => Links.ToMany.LinkGroups.Find(TechnologicalProcessOneToMany.TPMaterials) != null ? Links.ToMany[TechnologicalProcessOneToMany.TPMaterials] : null;

		#endregion

		#region ProducedDSEGroup

		public OneToManyRelation ProducedDSEGroup => Links.ToMany.LinkGroups.Find(TechnologicalProcessOneToMany.ProducedDSE) != null ? Links.ToMany[TechnologicalProcessOneToMany.ProducedDSE] : null;

		#endregion

		#region InstructionsGroup

		public OneToManyRelation InstructionsGroup => Links.ToMany.LinkGroups.Find(TechnologyCommonGroups.Instructions) != null ? Links.ToMany[TechnologyCommonGroups.Instructions] : null;

		#endregion

		#region ComputationsGroup

		public OneToManyRelation ComputationsGroup => Links.ToMany.LinkGroups.Find(TechnologyElementToManyTables.TechnologicalComputations) != null ? Links.ToMany[TechnologyElementToManyTables.TechnologicalComputations] : null;

		#endregion

		#region Materials

		/// <summary>
		/// Casts the relation's link reference; null when the group is absent or the reference has
		/// another type, which also makes the provider's Materials null.
		/// </summary>
		public TechnologicalProcessMaterialReference Materials => MaterialGroup?.LinkReference as TechnologicalProcessMaterialReference;

		#endregion

		#region Equipments

		public TechnologicalProcessEquipmentReference Equipments => EquipmentGroup?.LinkReference as TechnologicalProcessEquipmentReference;

		#endregion

		#region Computations

		public TechnologicalComputationsReference Computations => ComputationsGroup?.LinkReference as TechnologicalComputationsReference;

		#endregion		

		#region TechnologicalProcessCADValuesReceiver

		/// <summary>
		/// A new receiver is built on each read, and its delegate reads SketchFile each time the
		/// receiver invokes it rather than when the receiver is built.
		/// </summary>
		public CADValuesReceiver TechnologicalProcessCADValuesReceiver => new CADValuesReceiver(() => SketchFile);


		#endregion

		#region TechnologicalProcessCADObjectReceiver
		public CADObjectReceiver TechnologicalProcessCADObjectReceiver => new CADObjectReceiver(() => SketchFile);


		#endregion
		#endregion
		#region ITechnologicalProcessParametersProvider implementation

		/// <summary>
		/// The getters return parameter objects where the interface expects string, int or double
		/// values, relying on the parameter types' conversions. The setters write through Value.
		/// </summary>
		string ITechnologicalProcessParametersProvider.Name
		{
			get => Name;
			set => Name.Value = value;
		}

		string ITechnologicalProcessParametersProvider.Denotation
		{
			get => Denotation;
			set => Denotation.Value = value;
		}

		string ITechnologicalProcessParametersProvider.Letter
		{
			get => Letter;
			set => Letter.Value = value;
		}

		string ITechnologicalProcessParametersProvider.RefPackageNum
		{
			get => RefPackageNum;
			set => RefPackageNum.Value = value;
		}

		string ITechnologicalProcessParametersProvider.DocPackageNum
		{
			get => DocPackageNum;
			set => DocPackageNum.Value = value;
		}

		int ITechnologicalProcessParametersProvider.AmountAtLaunch
		{
			get => AmountAtLaunch;
			set => AmountAtLaunch.Value = value;
		}

		string ITechnologicalProcessParametersProvider.Version
		{
			get => Version;
			set => Version.Value = value;
		}

		double ITechnologicalProcessParametersProvider.DseMass
		{
			get => DseMass;
			set => DseMass.Value = value;
		}

		double ITechnologicalProcessParametersProvider.SumPieceTime
		{
			get => SumPieceTime;
			set => SumPieceTime.Value = value;
		}

		double ITechnologicalProcessParametersProvider.SumPrepTime
		{
			get => SumPrepTime;
			set => SumPrepTime.Value = value;
		}

		int ITechnologicalProcessParametersProvider.ToleranceGroup
		{
			// ToleranceGroup reads through GetInt32 rather than the conversion used by the other
			// getters.
			get => ToleranceGroup.GetInt32();
			set => ToleranceGroup.Value = value;
		}

		FileObject ITechnologicalObjectSketchProvider.Sketch => SketchFile;

		CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver => TechnologicalProcessCADObjectReceiver;

		event EventHandler ITechnologicalObjectSketchProvider.SketchChanged
		{
			add => _sketchChanged += value;
			remove => _sketchChanged -= value;
		}

		CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver => TechnologicalProcessCADValuesReceiver;

		UserReferenceObject ITechnologicalProcessParametersProvider.ProductionUnit => ProductionUnit?.LinkedObject as UserReferenceObject;

		/// <summary>
		/// Provider consumers always get a freshly built loader, so each read of this property
		/// discards the cached operations.
		/// </summary>
		IEnumerable<ITechnologicalOperationParametersProvider> ITechnologicalProcessParametersProvider.Operations => GetOperations(true);

		/// <summary>
		/// Null, not empty, when the equipment relation is absent.
		/// </summary>
		IEnumerable<ITechnologicalEquipmentParametersProvider> ITechnologicalProcessParametersProvider.Equipments => Equipments?.Objects;

		IEnumerable<ITechnologicalMaterialParametersProvider> ITechnologicalProcessParametersProvider.Materials => Materials?.Objects;

		/// <summary>
		/// Linked objects that do not implement the instruction provider interface are skipped.
		/// </summary>
		IEnumerable<ITechnologicalInstructionParametersProvider> ITechnologicalProcessParametersProvider.Instructions => InstructionsGroup?.Objects.OfType<ITechnologicalInstructionParametersProvider>();

		IEnumerable<NomenclatureReferenceObject> ITechnologicalProcessParametersProvider.ProducedDSE => ProducedDSEGroup?.Objects.OfType<NomenclatureReferenceObject>();

		ITechnologicalProcessParametersProvider ITechnologicalProcessParametersProvider.CommonTechnologicalProcess => CommonTechnologicalProcess;

		IEnumerable<ITechnologicalElementParametersProvider> ITechnologicalProcessParametersProvider.TechnologicalElements => GetTechnologicalElements(true);

		/// <summary>
		/// A null prototype is allowed and passed on to CreateElement as null. Any non-null
		/// prototype that is not a StructuredTechnologicalOperation throws before anything is
		/// created.
		/// </summary>
		ITechnologicalOperationParametersProvider ITechnologicalProcessParametersProvider.CreateOperation(ITechnologicalOperationParametersProvider operation)
		{
			if (operation != null &&
				!(operation is StructuredTechnologicalOperation))
				throw new InvalidOperationException("Incorrect prototype type.");
			var structureOperation = operation as StructuredTechnologicalOperation;
			return (ITechnologicalOperationParametersProvider)CreateElement(Reference.Classes.StructuredTechnologicalOperation, structureOperation);
		}

		IEnumerable<ITechnologicalParameterParametersProvider> IParametersOwnerParametersProvider.Parameters => Parameters.Objects.OfType<ITechnologicalParameterParametersProvider>();

		/// <summary>
		/// With a prototype, the copy is created in TechnologicalParametersGroup cast as a
		/// one-to-many table. Without one, a new object comes from
		/// Parameters.CreateReferenceObject.
		/// </summary>
		ITechnologicalParameterParametersProvider IParametersOwnerParametersProvider.CreateParameter(ITechnologicalParameterParametersProvider parameter)
		{
			if (parameter != null && !(parameter is TechnologyElements.TechnologicalParameters.TechnologicalParameter))
			{
				throw new InvalidOperationException("Incorrect prototype type.");
			}
			var prototype = parameter as TechnologyElements.TechnologicalParameters.TechnologicalParameter;
			if (prototype != null)
			{
				return (ITechnologicalParameterParametersProvider)prototype.CreateCopy(TechnologicalParametersGroup as OneToManyTable);
			}
			return (ITechnologicalParameterParametersProvider)Parameters.CreateReferenceObject();
		}

		/// <summary>
		/// The class of the new element depends on this process's class. A common technological
		/// process creates a TechnologicalElement; any other process creates a
		/// ConstructiveTechnologicalElement.
		/// </summary>
		ITechnologicalElementParametersProvider ITechnologicalProcessParametersProvider.CreateTechnologicalElement(ITechnologicalElementParametersProvider technologicalElement)
		{
			if (technologicalElement != null &&
				!(technologicalElement is StructureTechnologicalElement))
				throw new InvalidOperationException("Incorrect prototype type.");
			var element = technologicalElement as StructureTechnologicalElement;
			if (Class.IsCommonTechnologicalProcess)
				return (ITechnologicalElementParametersProvider)CreateElement(Reference.Classes.TechnologicalElement, element);
			return (ITechnologicalElementParametersProvider)CreateElement(Reference.Classes.ConstructiveTechnologicalElement, element);
		}

		/// <summary>
		/// The three explicit overloads forward to the private CreateEquipment chain: text, then
		/// parsed Filter, then the found equipment object.
		/// </summary>
		ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(string searchFilter)
		{
			return CreateEquipment(searchFilter);
		}

		ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(Filter searchFilter)
		{
			return CreateEquipment(searchFilter);
		}

		ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(ReferenceObject stoEquipment)
		{
			return CreateEquipment(stoEquipment);
		}

		/// <summary>
		/// Builds one batch load for the fresh operation list: the two time-unit links, the
		/// production unit, and the equipment relation together with each equipment's catalog link
		/// and its production units. All of these then load in a single LoadLinks call.
		/// </summary>
		void ITechnologicalProcessParametersProvider.LoadShedulingParameters()
		{
			var loadSettings = new LoadSettings(Reference.ParameterGroup);
			loadSettings.AddRelation(TechnologicalProcessOneToOne.TPSumPieceTimeLinksUnit);
			loadSettings.AddRelation(TechnologicalProcessOneToOne.TPSumPrepTimeLinksUnit);
			loadSettings.AddRelation(TechnologyCommonGroups.ProductionUnit);
			{
				loadSettings.AddRelation(TechnologicalProcessOneToMany.TPEquipment).
					AddRelation(EquipmentParameters.TPEquipmentLinksSTO).
					AddRelation(TechnologicalEquipmentReferenceObject.Relations.ProductionUnits);
			}
			Reference.LoadLinks(GetOperations(true).ToList<ReferenceObject>(), loadSettings);
		}

		#endregion

		#region Реализация интерфейса IReferenceObject

		/// <summary>
		/// Double dispatch: the visitor's overload for this concrete type is selected.
		/// </summary>
		public override void Accept(ITechnologicalObjectsVisitor visitor) => visitor.Visit(this);

		#endregion

		#region Реализация интерфейса ITechnologicalProcess

		/// <summary>
		/// Only the first produced product is checked. When no product is linked, an exception is
		/// thrown instead of returning false.
		/// </summary>
		public bool CheckProductExistInConfiguration()
		{
			var product = GetProducedProducts().FirstOrDefault();
			if (product == null)
			{
				throw new InvalidOperationException(Strings.Messages.TechnologyProducedProductNotLinked);
			}
			return product?.CheckExistInConfiguration() ?? false;
		}

		public IEnumerable<Interfaces.ITechnologicalOperation> GetOperations() => GetOperations(true);

		/// <summary>
		/// Creates one assembly operation for the given composition object, copies its product
		/// applicability to the operation, then adds each child hierarchy link as a part.
		/// </summary>
		public void CreateAssemblyOperation(Interfaces.ICompositionObject materialObject)
		{
			AssemblyTechnologicalOperation CreateOperationNested(MaterialObject compositionObject)
			{
				// The operation is created as a child of this process with the AssemblyOperation
				// class. EndChanges is called after the name and assembly node are set, and before
				// applicability is copied.
				AssemblyTechnologicalOperation operation = (AssemblyTechnologicalOperation)Reference.CreateReferenceObject(
						this,
						Reference.Classes.AssemblyOperation);

				operation.Name.Value = compositionObject.Name;
				operation.SetAssemblyNode(compositionObject);
				operation.EndChanges();
				return operation;
			}

			// When the core object is not a MaterialObject, the method returns without creating an
			// operation.
			if (!(materialObject.GetCoreObject() is MaterialObject compositionObject))
				return;

			var assemblyOperation = CreateOperationNested(compositionObject);
			Reference.Connection.References.
				ProductsApplicability.CopyApplicability(compositionObject, assemblyOperation);

			foreach (var child in materialObject.GetComplexHierarchyLinksToChildren())
			{
				assemblyOperation.AddPart(child);
			}
		}

		/// <summary>
		/// Identifies the stage whose arrival triggers the renumbering and stage move in
		/// OnStageChanged; it is compared by Guid and resolved with Stage.Find.
		/// </summary>
		private static Guid _storageStageGuid = new Guid("9826e84a-a0a7-404b-bf0e-d61b902e346a");

		IEnumerable<Interfaces.ICompositionObject> ISupportProducedProducts.GetProducedProducts()
		{
			// The produced-part relation is reloaded on every call, so the result reflects the
			// stored links rather than a cached list. Linked objects that are not MaterialObject
			// are skipped.
			ProducedDSEGroup.Objects.Reload();
			return ProducedDSEGroup.Objects.OfType<MaterialObject>().Select(o => (Interfaces.ICompositionObject)CompositionObjectAdapterFactory.Create(o));
		}

		#endregion

		#region Реализация интерфейса (рефакторинг для ITPO-63705)

		/// <summary>
		/// Uses the freshly loaded operation list and keeps only operations implementing
		/// IAssemblyTechnologicalOperation.
		/// </summary>
		public virtual IEnumerable<Interfaces.ISupportAssemblyNode> GetObjectsSupportingAssemblyNodes()
			=> GetOperations().OfType<Interfaces.IAssemblyTechnologicalOperation>();
		#endregion

		#region Вспомогательные Методы

		/// <summary>
		/// For the instructions group, adding an object whose class does not inherit the
		/// instruction type throws. Removal-only changes, where addObject is null, go straight to
		/// the base check, as do all other groups.
		/// </summary>
		public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			if (link.LinkGroup.Guid == TechnologyCommonGroups.Instructions)
			{
				if (addObject == null)
					return base.CanChangeLink(link, addObject, removeObject);
				if (!addObject.Class.IsInherit(SelroLia.DOCs.References.Instructions.InstructionTypes.Keys.Instruction))
					throw new InvalidOperationException(Strings.Messages.TechnologyProcessRequiresInstructionType);
			}

			return base.CanChangeLink(link, addObject, removeObject);
		}

		/// <summary>
		/// Recurses into children before handling the node itself, so deeper nodes get their
		/// operations first. For assembly A containing B, which contains C, operations are created
		/// for C, then B, then A, wherever CanConnectAssembly allows.
		/// </summary>
		private void CreateAssemblyOperations(NomenclatureReferenceObject nomenclatureObject)
		{
			#region Local Functions

			// Creates the operation under this process, copies the node's name and binds the node.
			// Unlike CreateAssemblyOperation, it copies no applicability and adds no parts.
			void CreateAssemblyOperationLocal(NomenclatureReferenceObject compositionObject)
			{
				AssemblyTechnologicalOperation operation =
					(AssemblyTechnologicalOperation)Reference.CreateReferenceObject(
						this,
						Reference.Classes.AssemblyOperation);

				operation.Name.Value = compositionObject.Name.Value;
				operation.SetAssemblyNode(compositionObject);
				operation.EndChanges();
			}

			#endregion
			foreach (NomenclatureReferenceObject node in nomenclatureObject.Children)
				CreateAssemblyOperations(node);

			// A node that fails the check is skipped, but its children were already handled above.
			if (!CanConnectAssembly(nomenclatureObject))
				return;

			CreateAssemblyOperationLocal(nomenclatureObject);
		}

		/// <summary>
		/// Проверяет возможность сборки состава изделия представленного объектом nomenclatureObject, 
		/// путём создания сборочной операции в тех. процессе.
		/// </summary>
		/// <param name="nomenclatureObject">Объект номенклатуры(элемент состава изделия)</param>
		private bool CanConnectAssembly(NomenclatureReferenceObject nomenclatureObject)
		{
			if (nomenclatureObject == null)
				throw new ArgumentNullException(nameof(nomenclatureObject));
			// The node's class must inherit at least one allowed nomenclature type.
			if (!AssemblyTechnologicalOperation.AllowedNomenclatureTypesGuids.Any(nomenclatureType =>
						nomenclatureObject.Class.IsInherit(nomenclatureType)))
			{//не входит в список разрешённых типов
				return false;
			}

			// The duplicate check runs against the cached operation list from GetOperations(false)
			// and compares assembly nodes by reference.
			if (GetOperations(false).OfType<AssemblyTechnologicalOperation>()
										.Any(operation => operation.GetAssemblyNode() == nomenclatureObject))
			{//у этого объекта номенклатуры уже есть ранее созданная операция
				return false;
			}
			return true;
		}

		/// <summary>
		/// Whitespace or null text yields no filter, which leads to an equipment row without a
		/// catalog link. XML text is deserialized; any other text is parsed against the equipment
		/// reference description.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(string searchFilter)
		{
			var refInfo = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);

			Filter filter = null;
			if (!string.IsNullOrWhiteSpace(searchFilter))
				filter = CodeManager.IsXml(searchFilter)
					? Filter.Deserialize(searchFilter, refInfo.Connection)
					: Filter.Parse(searchFilter, refInfo.Description);

			return CreateEquipment(filter);
		}

		/// <summary>
		/// Only the first object matched by the filter is used. When nothing matches, the row is
		/// created unlinked, the same as with no filter.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(Filter searchFilter)
		{
			Reference equipmentRef = Reference.Connection.ReferenceCatalog
					.Find(TechnologyReferences.TechnologicalEquipment).CreateReference();

			if (searchFilter != null)
			{
				ReferenceObject stoEquipment = equipmentRef.Find(searchFilter, null)
					.FirstOrDefault();
				return CreateEquipment(stoEquipment);
			}
			return CreateEquipment((ReferenceObject)null);
		}

		/// <summary>
		/// Only a TechnologicalEquipmentReferenceObject is linked, and its name copied into
		/// EquipStr; any other object, or null, leaves the new row unlinked. This dereferences
		/// Equipments, which is null when the equipment relation is absent.
		/// </summary>
		private TechnologicalProcessEquipment CreateEquipment(ReferenceObject stoEquipment)
		{
			var newEquipment = Equipments.CreateReferenceObject(Equipments.Classes.StructuredTechnologicalProcessEquipmentClass);
			if (stoEquipment is TechnologicalEquipmentReferenceObject newStoEquipment)
			{
				newEquipment.LinkedSTOObject = newStoEquipment;
				newEquipment.EquipStr.Value = newStoEquipment.Name;
			}

			return newEquipment;
		}

		#endregion

		#region Классы

		/// <summary>
		/// Lazily loads and sorts the process's descendant operations; the owner keeps one instance
		/// until a reload is requested.
		/// </summary>
		private class OperationsLoader : IEnumerable<StructuredTechnologicalOperation>
		{
			private StructuredTechnologicalProcess _owner;
			/// <summary>
			/// Keys are hierarchy paths compared by OrderComparer. The operation Id ends each key,
			/// so two operations sharing the same order path still get different keys.
			/// </summary>
			private SortedList<int[], StructuredTechnologicalOperation> _operations;

			#region Конструкторы

			public OperationsLoader(StructuredTechnologicalProcess process)
			{
				_owner = process;
			}

			#endregion

			#region Методы

			private void Load()
			{
				_operations = new SortedList<int[], StructuredTechnologicalOperation>(new OrderComparer());
				// Loads all descendants recursively and keeps only
				// StructuredTechnologicalOperation objects.
				foreach (StructuredTechnologicalOperation operation in _owner.Children.RecursiveLoad(true).OfType<StructuredTechnologicalOperation>())
				{
					_operations.Add(GetKey(operation), operation);
				}
			}

			/// <summary>
			/// The list starts as Id then Order, appends each ancestor's Order up to but excluding
			/// the owning process, and is then reversed. For an operation with Id 57 and Order 2,
			/// whose parent has Order 3 and sits directly under the process, the list [57, 2, 3]
			/// becomes the key [3, 2, 57].
			/// </summary>
			private int[] GetKey(StructuredTechnologicalOperation operation)
			{
				List<int> result = new List<int>
				{
					operation.SystemFields.Id,
					operation.SystemFields.Order.Value
				};

				for (ReferenceObject ro = operation.Parent; ro != null && ro.SystemFields.Guid != _owner.SystemFields.Guid; ro = ro.Parent)
				{
					result.Add(ro.SystemFields.Order.Value);
				}

				result.Reverse();

				return result.ToArray();
			}

			#endregion

			#region Реализация интерфейса IEnumerable<StructuredTechnologicalOperation>

			public IEnumerator<StructuredTechnologicalOperation> GetEnumerator()
			{
				// An empty result counts as not loaded, so a process without operations queries
				// again on every enumeration.
				if (_operations == null || _operations.Count == 0)
					Load();
				return _operations.Values.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion

			#region Классы

			/// <summary>
			/// Compares keys element by element, and a null or empty key sorts first. For [3, 2,
			/// 57] against [3, 4, 12], index 1 gives 2 &lt; 4, so the result is -1. When one key is
			/// a prefix of the other, the shorter key sorts first: [3] comes before [3, 2].
			/// </summary>
			private class OrderComparer : IComparer<int[]>
			{
				public int Compare(int[] x, int[] y)
				{
					if (x == null || x.Length == 0)
					{
						if (y == null || y.Length == 0)
							return 0;
						else
							return -1;
					}

					if (y == null || y.Length == 0)
						return 1;

					// Only the common prefix is compared element by element; the length comparison
					// below breaks ties.
					int minLength = x.Length > y.Length ? y.Length : x.Length;

					for (int i = 0; i < minLength; i++)
					{
						int cmp = x[i].CompareTo(y[i]);
						if (cmp != 0)
							return cmp;
					}

					if (x.Length == y.Length)
						return 0;
					else if (x.Length > y.Length)
						return 1;
					else
						return -1;
				}
			}

			#endregion
		}

		/// <summary>
		/// Lazily loads the process's descendant technological elements in the order returned by
		/// the recursive load, with no sorting.
		/// </summary>
		private class TechnologicalElementsLoader : IEnumerable<StructureTechnologicalElement>
		{
			private StructuredTechnologicalProcess _owner;
			private List<StructureTechnologicalElement> _elements;

			#region Конструкторы

			public TechnologicalElementsLoader(StructuredTechnologicalProcess process)
			{
				_owner = process;
			}

			#endregion

			#region Методы

			private void Load()
			{
				_elements = _owner.Children.RecursiveLoad(true).OfType<StructureTechnologicalElement>().ToList();
			}

			#endregion

			#region Реализация интерфейса IEnumerable<StructureTechnologicalElement>

			public IEnumerator<StructureTechnologicalElement> GetEnumerator()
			{
				// As with operations, an empty list triggers a new load on every enumeration.
				if (_elements == null || _elements.Any()==false)
					Load();
				return _elements.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}

			#endregion
		}
		#endregion
	}
}
