/*
 * Models one technological step inside a technological process and connects its stored parameters
 * and links to the provider interfaces used by the rest of the technology model. Typed properties
 * read fields by Guid through ParameterValues, and they resolve one-to-one and one-to-many link
 * groups only after checking that the group exists. Factory helpers fill the step's equipment and
 * processing-mode tables from catalog references. During an edit session, change notifications
 * from the Parameters table are forwarded to subscribers, and this forwarding is switched on in
 * OnBeginChanges and off again when the changes are applied or cancelled. A user-written step
 * template is tokenized, parsed and rendered into HTML, and the result is stored back into the
 * Text parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using HtmlAgilityPack;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.ItemTypes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Plugins.Technology;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.TechnologicalComputations;
using SelroLia.DOCs.Technology.References;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Model.Technology.TextEditor;
using SelroLia.Model.Technology.TextTokenizer;
using SelroLia.Model.Technology.Types;
using SelroLia.Technology;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
    /// <summary>
    /// Технологический переход
    /// </summary>
    public class StructuredTechnologicalStep : TechnologyElement, ITechnologicalStepParametersProvider, ITechnologicalObjectParametersProvider, ITechnologicalObjectSketchProvider, IParametersOwnerParametersProvider, ISupportStepPropertiesControl, IStepTextTokenizer
    {
        #region Классы, перечисления

        /// <summary>
        /// Guids of the step's own fields; the typed parameter properties below use them as keys
        /// into ParameterValues.
        /// </summary>
        public static class StepFieldKeys
        {
			/// <summary> Доп. время </summary>			
			public static readonly Guid AddTime = new Guid("547e9c39-6a92-4433-8bce-767f779339f5");
			/// <summary> Осн. время </summary>			
			public static readonly Guid BaseTime = new Guid("36426165-393c-4d3c-bcb8-2a3994d97fa0");
			/// <summary> Текст перехода </summary>			
			public static readonly Guid StepTxt = new Guid("70dd03e7-2e15-404f-9f14-faec5cacf18c");
            /// <summary> Текст перехода сформирован пользователем с формулами </summary>
            public static readonly Guid CustomStepTextTemplate = new Guid("f2c82a4a-95bf-4929-b48f-712468fbc05c");
        }
        /// <summary>
        /// Guids of the link groups specific to a step; they are used with Links.ToOne and with the
        /// processing-mode table lookup.
        /// </summary>
        public static class RelationKeys
        {
            /// <summary> Шаблон текста перехода </summary>
            public static readonly Guid StepTextTemplate = new Guid("7b7d81ce-a7b9-42d3-b2e0-40009c5a239e");
            /// <summary> Режимы обработки </summary>
            public static readonly Guid ProcessingModes = new Guid("e8dad54e-af27-4ce1-abdb-1fed3a3f433e");
            /// <summary>
            /// Identifies the one-to-one link group that points from the step to its structure
            /// technological element.
            /// </summary>
            public static readonly Guid StepTechnologicalElement = new Guid("c2a5f34e-eb15-4ca4-afd2-2ce33464e15f");

        }
        #endregion

        #region События

#pragma warning disable 0067
        /// <summary>
        /// Backing delegate for the explicit SketchChanged event; OnLinkChanged raises it when the
        /// sketch link changes.
        /// </summary>
        private EventHandler _sketchChanged;
        /// <summary>
        /// Guards the writes to Name and Text in ConvertStepTextToHtml, so that two renders running
        /// at the same time do not interleave those two assignments.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Serializes adding and removing handlers for the three ISupportStepPropertiesControl
        /// events, and also raising ParameterAdded.
        /// </summary>
        private readonly object _eventLock = new object();
        /// <summary>
        /// Created once in the constructor around this step; it supplies the parameter lookup, the
        /// unknown-parameter list and duplicate detection for the custom template.
        /// </summary>
        private readonly StepTextEvaluator _textEvaluator;
        /// <summary>
        /// Subscribers registered through ISupportStepPropertiesControl.ParameterAdded; they are
        /// invoked from TechnologicalParametersReference_ObjectChanged, but only while an edit
        /// session has the Parameters subscription active.
        /// </summary>
        private EventHandler<ObjectAddedEventArgs> _parameterAddedHandlers;
#pragma warning restore 0067

        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор для TechnologicalProcessReference
        /// </summary>
        public StructuredTechnologicalStep(TechnologicalProcessReference reference)
            : base(reference)
        {
            // The evaluator keeps this step so that its queries run against the step's current
            // template and parameters.
            _textEvaluator = new StepTextEvaluator(this);
        }

        #endregion

        #region Свойства

        /// <summary>
        /// Операция
        /// </summary>
        public StructuredTechnologicalOperation Operation
        {
            // Walks up the Parent chain until it reaches the first ancestor that implements
            // ITechnologicalOperationParametersProvider. It returns null when there is no parent,
            // when no such ancestor exists, or when the ancestor it finds is not a
            // StructuredTechnologicalOperation, because the final step is an as-cast.
            get
            {
                ReferenceObject parent = Parent;
                if (parent != null)
                {
                    // When parent is null the loop is skipped entirely, and the cast below gives
                    // null.
                    while (!(parent is ITechnologicalOperationParametersProvider))
                    {
                        parent = parent.Parent;
                        if (parent == null)
                            return null;
                    }
                }

                return parent as StructuredTechnologicalOperation;
            }
        }

        #region Параметры

        /// <summary>
        /// Текст перехода
        /// </summary>
        public StringParameter Text { get { return (StringParameter)ParameterValues[StepFieldKeys.StepTxt]; } }

        /// <summary>
        /// Порядок расчета
        /// </summary>
        public StringParameter Order { get { return (StringParameter)ParameterValues[TechnologyElement.FieldKeys.Order]; } }

        /// <summary>
        /// Способ нумерации
        /// </summary>
        public Int32Parameter NumberingType { get { return (Int32Parameter)ParameterValues[TechnologyElement.FieldKeys.NumberingType]; } }

        /// <summary>
        /// Осн. время
        /// </summary>
        public DoubleParameter BaseTime { get { return (DoubleParameter)ParameterValues[StepFieldKeys.BaseTime]; } }

        /// <summary>
        /// Доп. время
        /// </summary>
        public DoubleParameter AdditionalTime { get { return (DoubleParameter)ParameterValues[StepFieldKeys.AddTime]; } }

        /// <summary>
        /// Текст перехода сформирован пользователем с формулами
        /// </summary>
        public StringParameter CustomStepTextTemplate { get { return (StringParameter)ParameterValues[StepFieldKeys.CustomStepTextTemplate]; } }

        /// <summary>
        /// Единица измерения осн. времени
        /// </summary>
        public Unit BaseTimeUnit { get { return BaseTimeUnitLink?.LinkedObject as Unit; } }

        /// <summary>
        /// Связь с единицой измерения осн. времени
        /// </summary>
        public OneToOneLink BaseTimeUnitLink
        {
            // Returns null when this object's link groups do not include the base-time unit group.
            // BaseTimeUnit depends on that null through ?. and so also returns null.
            get
            {
                if (Links.ToOne.LinkGroups.Find(TechnologicalProcess.OneToOneGroups.TPSumPieceTimeLinksUnit) != null)
                {
                    return Links.ToOne[TechnologicalProcess.OneToOneGroups.TPSumPieceTimeLinksUnit];
                }
                return null;                
            }
        }

        /// <summary>
        /// Единица измерения доп. времени
        /// </summary>
        public Unit AdditionalTimeUnit { get { return AdditionalTimeUnitLink?.LinkedObject as Unit; } }

        /// <summary>
        /// Связь с единицой измерения доп. времени
        /// </summary>
        public OneToOneLink AdditionalTimeUnitLink
        {
            // Checks for the group before indexing, like BaseTimeUnitLink, so that a missing
            // preparation-time unit group yields null.
            get
            {
                if (Links.ToOne.LinkGroups.Find(TechnologicalProcess.OneToOneGroups.TPSumPrepTimeLinksUnit) != null)
                {
                    return Links.ToOne[TechnologicalProcess.OneToOneGroups.TPSumPrepTimeLinksUnit];
                }
                return null;
            }
        }

        /// <summary>
        /// Эскиз
        /// </summary>
        public FileObject SketchFile { get { return SketchFileLink?.LinkedObject as FileObject; } }

        /// <summary>
        /// Связь с эскизом
        /// </summary>
        public OneToOneLink SketchFileLink
        {
            // Returns null when no sketch link group is present. OnLinkChanged compares the
            // changed link against this value to decide whether to raise SketchChanged.
            get
            {
                if (Links.ToOne.LinkGroups.Find(TechnologicalProcess.OneToOneGroups.SketchFile) != null)
                {
                    return Links.ToOne[TechnologicalProcess.OneToOneGroups.SketchFile];
                }
                return null;
            }
        }

        /// <summary>
        /// Связь с Шаблоном текста перехода
        /// </summary>
        public OneToOneLink StepTextTemplateLink
        {
            // Returns null when the step has no template link group; the StepTextTemplate setter
            // depends on that null.
            get
            {
                if (Links.ToOne.LinkGroups.Find(RelationKeys.StepTextTemplate) != null)
                {
                    return Links.ToOne[RelationKeys.StepTextTemplate];
                }
                return null;
            }
        }

        /// <summary>
        /// Шаблон текста перехода
        /// </summary>
        public ReferenceObject StepTextTemplate
        {
            get
            {
                return StepTextTemplateLink?.LinkedObject;
            }
            // Assigning a template needs the link group to exist and throws
            // InvalidOperationException when it is missing. Changing the link then reaches
            // OnLinkChanged, which calls RefreshText.
            set
            {
                if (StepTextTemplateLink == null)
                {
                    throw new InvalidOperationException("Отсутствует связь \"Шаблон текста перехода\"");
                }
                StepTextTemplateLink.SetLinkedObject(value);
            }
        }

        /// <summary>
        /// Связь по графе Оборудование
        /// </summary>
        public OneToManyRelation EquipmentGroup
        {
            // Equipment one-to-many group; it returns null when absent, and the Equipments
            // reference property follows it through ?.
            get
            {
                if (Links.ToMany.LinkGroups.Find(TechnologicalProcess.OneToManyGroups.TPEquipment) != null)
                {
                    return Links.ToMany[TechnologicalProcess.OneToManyGroups.TPEquipment];
                }
                return null;
            }
        }

        /// <summary>
        /// Связь по графе Материалы
        /// </summary>
        public OneToManyRelation MaterialGroup
        {
            // Materials one-to-many group, with the same null-when-absent behaviour that Materials
            // depends on.
            get
            {
                if (Links.ToMany.LinkGroups.Find(TechnologicalProcess.OneToManyGroups.TPMaterials) != null)
                {
                    return Links.ToMany[TechnologicalProcess.OneToManyGroups.TPMaterials];
                }
                return null;
            }
        }

        /// <summary>
        /// Computations group; Computations returns null when this group is absent or when its link
        /// reference is of another type.
        /// </summary>
        public OneToManyRelation ComputationsGroup
        {
            get
            {

                if (Links.ToMany.LinkGroups.Find(TechnologyElementToManyTables.TechnologicalComputations) != null)
                {
                    return Links.ToMany[TechnologyElementToManyTables.TechnologicalComputations];
                }
                return null;
            }
        }

        /// <summary>
        /// Ссылка на материалы
        /// </summary>
        public TechnologicalProcessMaterialReference Materials { get { return MaterialGroup?.LinkReference as TechnologicalProcessMaterialReference; } }

        /// <summary>
        /// Ссылка на оборудование
        /// </summary>
        public TechnologicalProcessEquipmentReference Equipments { get { return EquipmentGroup?.LinkReference as TechnologicalProcessEquipmentReference; } }

        /// <summary>
        /// Ссылка на все расчеты ТП
        /// </summary>
        public TechnologicalComputationsReference Computations { get { return ComputationsGroup?.LinkReference as TechnologicalComputationsReference; } }


        /// <summary>
        /// Связь по графе Инструкции
        /// </summary>
        public OneToManyRelation InstructionsGroup
        {
            // Instructions group; when it is missing, the explicit Instructions property returns
            // null rather than an empty sequence.
            get
            {
                if (Links.ToMany.LinkGroups.Find(TechnologyCommonGroups.Instructions) != null)
                {
                    return Links.ToMany[TechnologyCommonGroups.Instructions];
                }
                return null;
            }
        }

        /// <summary>
        /// Связь с режимами обработки
        /// </summary>
        public OneToManyTable ProcessingModesGroup
        {
            // Unlike the other groups, this one is found by the Guid of the linked reference's
            // parameter group and not by the link group's own Guid. Only table-type one-to-many
            // links are considered, and the first match wins.
            get
            {
                return Links.ToMany.FirstOrDefault(g => g.IsTableOneToMany && ((LinkInfo)g).LinkReference.ParameterGroup.Guid == RelationKeys.ProcessingModes) as OneToManyTable;
            }
        }

        /// <summary>
        /// Ссылка на режимы обработки
        /// </summary>
        public ProcessingModeReference ProcessingModes { get { return ProcessingModesGroup?.LinkReference as SelroLia.Model.Technology.References.TechnologyElements.ProcessingModes.ProcessingModeReference; } }

        /// <summary>
        /// Связь с технологическим элементом
        /// </summary>
        public OneToOneLink TechnologicalElementLink
        {
            get
            {
                if (Links.ToOne.LinkGroups.Find(RelationKeys.StepTechnologicalElement) != null)
                {
                    return Links.ToOne[RelationKeys.StepTechnologicalElement];
                }
                return null;
            }
        }

        /// <summary>
        /// Ссылка на объект типа \"Технологический элемент\"
        /// </summary>
        public StructureTechnologicalElement TechnologicalElement { get { return TechnologicalElementLink?.LinkedObject as StructureTechnologicalElement; } }

        #endregion

        #endregion

        #region Методы

        /// <summary>
        /// Returns null for blank input, or when the processing-modes catalog is not found or is
        /// not in Normal activity status. Otherwise it always creates a new row in ProcessingModes
        /// named after the input. It links that row to the catalog entry whose name parameter
        /// equals the input, but only if such an entry is found, so an unmatched name still
        /// produces an unlinked row.
        /// </summary>
        private ProcessingModeObject CreateProcessingMode(string processingMode)
        {
            if (string.IsNullOrWhiteSpace(processingMode))
                return null;

            ReferenceInfo ri = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.ProcessingModesParameters);
            if (ri == null || ri.ActivityStatus != GroupActivityStatus.Normal)
            {
                return null;
            }

            Reference reference = ri.CreateReference();
            ProcessingModeObject pmo = ProcessingModes.CreateReferenceObject();
            pmo.Name.Value = processingMode;
            ReferenceObject objPM = reference.FindOne(ri.Description.OneToOneParameters.Find(ProcessingModesParameters.ParName), processingMode);
            if (objPM != null)
            {
                pmo.ProcessingModeLink.SetLinkedObject(objPM);
            }

            return pmo;
        }

        /// <summary>
        /// Turns a filter string into a Filter. If the text is XML, it is deserialized against the
        /// connection; otherwise it is parsed against the equipment catalog description. A blank
        /// string leaves the filter null, which still results in an unlinked equipment row.
        /// </summary>
        private TechnologicalProcessEquipment CreateEquipment(string searchFilter)
        {
            var ri = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);
            Filter filter = null;

            if (!string.IsNullOrWhiteSpace(searchFilter))
            {
                filter = SelroLia.DOCs.Model.References.Macros.CodeManager.IsXml(searchFilter) ? Filter.Deserialize(searchFilter, Reference.Connection) : Filter.Parse(searchFilter, ri.Description);
            }

            return CreateEquipment(filter);
        }

        /// <summary>
        /// Takes only the first object the filter finds. A null filter skips the search and passes
        /// null on, so an equipment row is created in either case.
        /// </summary>
        private TechnologicalProcessEquipment CreateEquipment(Filter searchFilter)
        {
            var reference = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment).CreateReference();
            ReferenceObject roTechEquip =  searchFilter == null ? null : reference.Find(searchFilter).FirstOrDefault();

            return CreateEquipment(roTechEquip);
        }

        /// <summary>
        /// The final step in the CreateEquipment chain. It always adds a row of the step-equipment
        /// class to Equipments. Only a TechnologicalEquipmentReferenceObject is linked and has its
        /// name copied into EquipStr; for any other input, including null, the row is left empty.
        /// </summary>
        private TechnologicalProcessEquipment CreateEquipment(ReferenceObject stoEquipment)
        {
            TechnologicalProcessEquipment equip = Equipments.CreateReferenceObject(Equipments.Classes.StructuredTechnologicalStepEquipmentClass);
            if (stoEquipment is TechnologicalEquipmentReferenceObject link)
            {
                equip.LinkedSTOObject = link;
                equip.EquipStr.Value = link.Name;
            }
            return equip;
        }

        /// <summary>
        /// Renumbers steps within their operations. Steps that do not belong to a
        /// StructuredTechnologicalOperation are skipped.
        /// </summary>
        internal override void UpdateOrder()
        {
            StructuredTechnologicalOperation oper = Operation;
            if (oper == null)
                return;

            // Inside a packet set, the first step processed collects the distinct operations of
            // every step in the set, keyed by operation Id, and renumbers them all in one call.
            // The dictionary is cached as a context property, so that later steps of the same set
            // whose operation is already in it return at once instead of renumbering again. For
            // example, if six steps fall under two operations, UpdateStepNumbers runs once for
            // those two operations.
            DesktopObjectPacketSet<ReferenceObject> set = PacketSet;
            if (set != null)
            {
                var steps = set.GetContextProperty(nameof(StructuredTechnologicalStep)) as Dictionary<int, StructuredTechnologicalOperation>;
                if (steps == null)
                {
                    steps = new Dictionary<int, StructuredTechnologicalOperation>(set.Count);
                    foreach (ReferenceObject obj in set)
                    {
                        if (obj is StructuredTechnologicalStep st)
                        {
                            StructuredTechnologicalOperation op = st.Operation;
                            if (op != null)
                            {
                                int id = op.Id;
                                if (!steps.ContainsKey(id))
                                {
                                    steps.Add(id, op);
                                }
                            }
                        }
                    }
                    TechnologyPlugin.UpdateStepNumbers(steps.Values, GlobalParameters.StepStartNumber, GlobalParameters.StepInterval, GlobalParameters.StepLength);
                    set.SetContextProperty(nameof(StructuredTechnologicalStep), steps);

                    return;
                }
                else
                {
                    // A step whose operation is not in the cached dictionary falls through and
                    // renumbers just its own operation below.
                    if (steps.ContainsKey(oper.Id))
                        return;
                }
            }

            // Reached when there is no packet set, or when the cached set does not contain this
            // operation.
            TechnologyPlugin.UpdateStepNumbers(oper, GlobalParameters.StepStartNumber, GlobalParameters.StepInterval, GlobalParameters.StepLength);
        }

        /// <summary>
        /// Starts forwarding Parameters.ObjectChanged to ParameterAdded subscribers for the length
        /// of the edit session.
        /// </summary>
        protected override void OnBeginChanges(bool isAdded)
        {
            base.OnBeginChanges(isAdded);
            SubscribeObjectAdded();
        }

        /// <summary>
        /// Both apply and cancel detach the handler, so a later BeginChanges can attach it again
        /// without it being added twice.
        /// </summary>
        protected override bool OnApplyingChanges(bool endChanges)
        {
            bool result = base.OnApplyingChanges(endChanges);
            UnsubscribeObjectAdded();

            return result;
        }

        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            base.OnCancelChanges(isAdded, prototype);
            UnsubscribeObjectAdded();
        }

        /// <summary>
        /// When the owning operation is an assembly operation, each DSE-type parameter of the step
        /// runs ChangeAssemblyComponentRest before the base deletion takes place.
        /// </summary>
        protected override void OnDelete()
        {
            if(Operation is AssemblyTechnologicalOperation)
            {
                foreach(DSETechnologicalParameter tp in Parameters.Objects.OfType<DSETechnologicalParameter>())
                {
                    tp.ChangeAssemblyComponentRest();
                }
            }
            base.OnDelete();
        }

        /// <summary>
        /// A change to the custom template parameter triggers RefreshText before the base handling.
        /// </summary>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            if ((p != null) && p.ParameterInfo.Guid == StepFieldKeys.CustomStepTextTemplate)
            {
                RefreshText();
            }

            base.OnParameterChanged(p, oldValue);
        }

        /// <summary>
        /// RefreshText runs when the template link group changes, and SketchChanged fires when the
        /// changed link is the sketch link. Both happen before the base handler.
        /// </summary>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            if ((link != null) && link.LinkGroup.Guid == RelationKeys.StepTextTemplate)
            {
                RefreshText();
            }

            if (link == SketchFileLink)
            {
                _sketchChanged?.Invoke(this, null);
            }

            base.OnLinkChanged(link, addedObject, removedObject);
        }

        /// <summary>
        /// When a version is set and NumberingType is still 0, saving switches NumberingType to 1
        /// and clears Order.
        /// </summary>
        protected override bool OnSaving()
        {
            if (Version.IsEmpty == false && NumberingType == 0)
            {
                NumberingType.Value = 1;
                Order.Value = string.Empty;
            }

            return base.OnSaving();
        }

        /// <summary>
        /// Uses the base display string when it is non-empty, and otherwise falls back to the step
        /// text.
        /// </summary>
        protected override string ToStringBase()
        {
            string res = base.ToStringBase();
            if (!string.IsNullOrEmpty(res))
                return res;

            return Text;
        }
        #endregion

        #region ITechnologicalStepParametersProvider

        /// <summary>
        /// Reads and writes the Order parameter through the interface.
        /// </summary>
        string ITechnologicalStepParametersProvider.Order
        {
            get
            {
                return Order;
            }
            set
            {
                Order.Value = value;
            }
        }

        /// <summary>
        /// The getter returns the Text parameter, and values assigned through this interface are
        /// ignored. The text is written by ConvertStepTextToHtml.
        /// </summary>
        string ITechnologicalStepParametersProvider.Text
        {
            get
            {
                return Text;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// Through this interface, the template maps to the CustomStepTextTemplate parameter.
        /// </summary>
        string ITechnologicalStepParametersProvider.TextTemplate
        {
            get
            {
                return CustomStepTextTemplate;
            }

            set
            {
                CustomStepTextTemplate.Value = value;
            }
        }

        double ITechnologicalStepParametersProvider.BaseTime
        {
            get
            {
                return BaseTime;
            }

            set
            {
                BaseTime.Value = value;
            }
        }

        double ITechnologicalStepParametersProvider.AdditionalTime
        {
            get
            {
                return AdditionalTime;
            }

            set
            {
                AdditionalTime.Value = value;
            }
        }

        /// <summary>
        /// The getter always returns an empty string, and assigned values are discarded.
        /// </summary>
        string ITechnologicalStepParametersProvider.Index
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        
        /// <summary>
        /// Exposes the element's Version parameter through the interface, for both reading and
        /// writing.
        /// </summary>
        string ITechnologicalStepParametersProvider.Version
        {
            get
            {
                return Version;
            }

            set
            {
                Version.Value = value;
            }
        }

        FileObject ITechnologicalObjectSketchProvider.Sketch
        {
            get
            {
                return SketchFile;
            }
        }

        /// <summary>
        /// The lambda reads SketchFile each time the receiver calls it, so the receiver sees the
        /// sketch linked at that time rather than the one linked when the receiver was created.
        /// </summary>
        CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver
        {
            get
            {
                return new CADObjectReceiver(() => SketchFile);
            }
        }

        CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver
        {
            get
            {
                return new CADValuesReceiver(() => SketchFile);
            }
        }

        /// <summary>
        /// Performs the same upward search as the Operation property and returns its result as the
        /// interface type.
        /// </summary>
        ITechnologicalOperationParametersProvider ITechnologicalStepParametersProvider.Operation
        {
            get
            {
                ReferenceObject parent = Parent;
                if (parent == null)
                    return null;
                while (!(parent is ITechnologicalOperationParametersProvider))
                {
                    parent = parent.Parent;
                    if (parent == null)
                        return null;
                }
                return parent as StructuredTechnologicalOperation;
            }
        }

        /// <summary>
        /// Dereferences Equipments directly, unlike Instructions, which uses ?. and can return
        /// null.
        /// </summary>
        IEnumerable<ITechnologicalEquipmentParametersProvider> ITechnologicalStepParametersProvider.Equipments
        {
            get
            {
                return Equipments.Objects;
            }
        }

        IEnumerable<ITechnologicalMaterialParametersProvider> ITechnologicalStepParametersProvider.Materials
        {
            get
            {
                return Materials.Objects;
            }
        }

        /// <summary>
        /// Only objects in the Parameters table that implement the provider interface are returned.
        /// </summary>
        IEnumerable<ITechnologicalParameterParametersProvider> IParametersOwnerParametersProvider.Parameters
        {
            get
            {
                return Parameters.Objects.OfType<ITechnologicalParameterParametersProvider>();
            }
        }

        IEnumerable<ITechnologicalInstructionParametersProvider> ITechnologicalStepParametersProvider.Instructions
        {
            get
            {
                return InstructionsGroup?.Objects.OfType<ITechnologicalInstructionParametersProvider>();
            }
        }

        /// <summary>
        /// A non-null prototype must be a TechnologicalParameter, and anything else throws. A
        /// prototype is copied into TechnologicalParametersGroup, while null creates a blank
        /// parameter in Parameters.
        /// </summary>
        ITechnologicalParameterParametersProvider IParametersOwnerParametersProvider.CreateParameter(ITechnologicalParameterParametersProvider parameter)
        {
            if (parameter != null && !(parameter is TechnologicalParameter))
            {
                throw new InvalidOperationException("Incorrect prototype type.");
            }

            TechnologicalParameter tp = parameter as TechnologicalParameter;

            if (tp != null)
                return tp.CreateCopy(TechnologicalParametersGroup as OneToManyTable) as ITechnologicalParameterParametersProvider;

            return (ITechnologicalParameterParametersProvider)Parameters.CreateReferenceObject();
        }

        IEnumerable<IProcessingModeParametersProvider> ITechnologicalStepParametersProvider.ProcessingModes
        {
            get
            {
                return ProcessingModes.Objects;
            }
        }

        ITechnologicalElementParametersProvider ITechnologicalStepParametersProvider.TechnologicalElement
        {
            get
            {
                return TechnologicalElement;
            }
        }

        /// <summary>
        /// The explicit CreateProcessingMode and CreateEquipment members delegate to the private
        /// factories, which return concrete objects that the interface methods expose under the
        /// provider types.
        /// </summary>
        IProcessingModeParametersProvider ITechnologicalStepParametersProvider.CreateProcessingMode(string processingModeName)
        {
            return CreateProcessingMode(processingModeName);
        }

        ITechnologicalEquipmentParametersProvider ITechnologicalStepParametersProvider.CreateEquipment(string searchFilter)
        {
            return CreateEquipment(searchFilter);
        }

        ITechnologicalEquipmentParametersProvider ITechnologicalStepParametersProvider.CreateEquipment(Filter searchFilter)
        {
            return CreateEquipment(searchFilter);
        }

        ITechnologicalEquipmentParametersProvider ITechnologicalStepParametersProvider.CreateEquipment(ReferenceObject stoEquipment)
        {
            return CreateEquipment(stoEquipment);
        }
        #endregion

        #region ITechnologicalObjectSketchProvider

        /// <summary>
        /// Stores and removes handlers on the _sketchChanged delegate without taking a lock.
        /// </summary>
        event EventHandler ITechnologicalObjectSketchProvider.SketchChanged
        {
            add
            {
                _sketchChanged += value;
            }

            remove
            {
                _sketchChanged -= value;
            }
        }

        #endregion ITechnologicalObjectSketchProvider

        #region IStepTextTokenizer

        /// <summary>
        /// Implements double dispatch, so the visitor receives this object as a
        /// StructuredTechnologicalStep.
        /// </summary>
        public override void Accept(ITechnologicalObjectsVisitor visitor) => visitor.Visit(this);

        internal void RefreshText()
        {
        }

        /// <summary>
        /// Delegates the lookup of a parameter from its textual form to the step text evaluator.
        /// </summary>
        public ITechnologicalParameterParametersProvider GetStepParameterFromString(string str)
        {
            return _textEvaluator.GetStepParameterFromString(str);
        }

        /// <summary>
        /// Конвертирует сформированный пользователем текст перехода в Html-код
        /// </summary>
        /// <param name="complexSymbolsRenderer">Объект визитора для вычисления сложных символов</param>
        /// <param name="token">Токен для отмены конвертирования</param>
        public string ConvertStepTextToHtml(IMarkdownObjectsVisitor complexSymbolsRenderer, string fontFamily, int fontSize, System.Threading.CancellationToken token)
        {
            // The first word of the trimmed template, cut at the first space, becomes Name. For
            // example, "Drill hole D10" sets Name to "Drill", and a template with no space sets
            // Name to the whole text.
            var renderText = CustomStepTextTemplate.Value.Trim();
            int index = renderText.IndexOf(" ", StringComparison.Ordinal);
            lock (_lockObject)
            {
                Name.Value = renderText.Substring(0, index >= 0 ? index : renderText.Length);
            }
            // The template is tokenized and parsed into a tree of text objects.
            Tokenizer tk = new Tokenizer(renderText);
            Parser pr = new Parser(tk);
            TextObjectBase block = pr.Parse();

            var html = new MarkdownObjectsToHtmlVisitor(fontFamily, fontSize, token);
            // The complex-symbols visitor walks the tree first, before the HTML visitor renders
            // it.
            block.Accept(complexSymbolsRenderer);
            try
            {
                // When rendering is cancelled through the token, Text keeps its previous value.
                // The method still returns whatever HTML was produced up to that point.
                block.Accept(html);
                lock (_lockObject)
                {
                    Text.Value = html.Html;
                }
            }
            catch (OperationCanceledException)
            {
            }
            return html.Html;
        }

        #endregion IStepTextTokenizer

        #region ISupportStepPropertiesControl

        /// <summary>
        /// Copies the evaluator's list into a new list, so callers get a read-only snapshot that
        /// later evaluation does not change.
        /// </summary>
        ReadOnlyCollection<string> ISupportStepPropertiesControl.UnknownParametersInTemplate
        {
            get
            {
                var result = new List<string>();
                result.AddRange(_textEvaluator.UnknownParameters);

                return new ReadOnlyCollection<string>(result);
            }
        }

        /// <summary>
        /// Replaces the template with the evaluator's version without duplicates, then refreshes
        /// the text.
        /// </summary>
        void ISupportStepPropertiesControl.RenameDuplicateParametersInTemplate()
        {
            CustomStepTextTemplate.Value = _textEvaluator.GetTemplateWithoutDuplicates();
            RefreshText();
        }

        bool ISupportStepPropertiesControl.ContainsDuplicateParametersInTemplate => _textEvaluator.ContainsDuplicateParameters;

        string ISupportStepPropertiesControl.CustomTextTemplate
        {
            get
            {
                return CustomStepTextTemplate;
            }
            set
            {
                CustomStepTextTemplate.Value = value;
            }
        }

        OneToOneLink ISupportStepPropertiesControl.LinkToStepTemplate => StepTextTemplateLink;

        bool ISupportStepPropertiesControl.Changing => Changing;

        void ISupportStepPropertiesControl.RefreshText()
        {
            RefreshText();
        }

        /// <summary>
        /// Handlers are attached directly to Parameters.ObjectChanged, so they receive the table's
        /// own change notifications.
        /// </summary>
        event EventHandler<ObjectChangedEventArgs> ISupportStepPropertiesControl.ParameterChanged
        {
            add
            {
                lock (_eventLock)
                {
                    Parameters.ObjectChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    Parameters.ObjectChanged -= value;
                }
            }
        }

        /// <summary>
        /// These handlers are kept in _parameterAddedHandlers and fire from
        /// TechnologicalParametersReference_ObjectChanged. They receive the original sender and
        /// null event args.
        /// </summary>
        event EventHandler<ObjectAddedEventArgs> ISupportStepPropertiesControl.ParameterAdded
        {
            add
            {
                lock (_eventLock)
                {
                    _parameterAddedHandlers += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _parameterAddedHandlers -= value;
                }
            }
        }

        /// <summary>
        /// Forwards subscriptions to the Parameters table's ObjectDeleted event under _eventLock.
        /// </summary>
        event EventHandler ISupportStepPropertiesControl.ParameterDeleted
        {
            add
            {
                lock (_eventLock)
                {
                    Parameters.ObjectDeleted += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    Parameters.ObjectDeleted -= value;
                }
            }
        }

        #endregion ISupportStepPropertiesControl

        #region ObjectAdded

        /// <summary>
        /// Called from OnBeginChanges; it pairs with UnsubscribeObjectAdded, which is called on
        /// apply and on cancel.
        /// </summary>
        private void SubscribeObjectAdded()
        {
            Parameters.ObjectChanged += TechnologicalParametersReference_ObjectChanged;
        }

        private void UnsubscribeObjectAdded()
        {
            Parameters.ObjectChanged -= TechnologicalParametersReference_ObjectChanged;
        }

        /// <summary>
        /// Raised for each change in the Parameters table during editing. It invokes the
        /// ParameterAdded subscribers under _eventLock, so they are not added or removed while the
        /// invocation is running.
        /// </summary>
        private void TechnologicalParametersReference_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            lock (_eventLock)
            {
                _parameterAddedHandlers?.Invoke(sender, null);
            }
        }

        #endregion ObjectAdded
    }
}
