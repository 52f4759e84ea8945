/*
 * Represents one technological process record: it reads its parameters by Guid from the keys in
 * TechnologicalProcessParameters and reaches its linked groups by Guid from OneToOneGroups and
 * OneToManyGroups. A group getter returns null when that group is not in the object's link set,
 * and the typed child references are read through those group getters. The base class's change
 * callbacks (begin, cancel, save, parameter change and link change) are forwarded to two sets of
 * subscribers: the public typed events and the explicit IChangesAnnouncer events. AutoNumerate and
 * SumTimeByOperations load the operations (and, for numbering, their steps) and write order values
 * or summed times back inside change sessions. The explicit
 * ITechnologicalProcessParametersProvider members adapt these parameters and links for generic
 * consumers; equipment creation passes a filter string to a parsed Filter, then to the first
 * matching catalog object, and then to a new equipment entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.Model.Technology;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.Parameters;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology.References
{
    /// <summary>
    /// Объект "Технологический процесс"
    /// </summary>
    public class TechnologicalProcess : TechnologicalReferenceObject, IChangesAnnouncer<TechnologicalProcess>, IChangesAnnouncer, Model.Technology.Types.ITechnologicalObjectWithSketch, ITechnologicalProcessParametersProvider
    {
        #region Variables
        /// <summary>
        /// Created on first read of SketchValuesReceiver and reused after that. The receiver is
        /// given a delegate rather than the file, so it reads LinkedSketch again each time it calls
        /// it and sees a sketch linked later.
        /// </summary>
        private CADValuesReceiver sketchValuesReceiver;
        /// <summary>
        /// Backing field for the lazily created CADObjectReceiver. It follows the same delegate
        /// pattern as sketchValuesReceiver, so relinking the file does not require a new receiver.
        /// </summary>
        private CADObjectReceiver _cadObjectReciever;
        /// <summary>
        /// These six delegates hold the subscribers added through the explicit IChangesAnnouncer
        /// events, whose sender type is ReferenceObject. The matching Raise method calls them after
        /// the public typed event, and both get the same arguments object.
        /// </summary>
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesBegunAnnouncerEventArgs> changesBegunHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> changesCanceledHander;
        private ChangesAnnouncerEventHandler<ReferenceObject, SavedAnnouncerEventArgs> savedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ParameterChangedAnnouncerEventArgs> parameterChangedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, LinkChangedAnnouncerEventArgs> linkChangedHandler;
        private ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> deletedHandler;

        #endregion

        #region IChangesAnnouncer<TechnologicalProcess> Members

        /// <summary>
        /// Событие, возникающее при открытии объекта на изменение
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, ChangesBegunAnnouncerEventArgs> 
            ChangesBegun;

        /// <summary>
        /// Событие, возникающее при отмене изменений
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, ChangesAnnouncerEventArgs> 
            ChangesCanceled;

        /// <summary>
        /// Событие, возникающее при сохранении объекта
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, SavedAnnouncerEventArgs>
            Saved;

        /// <summary>
        /// Событие, возникающее при изменении параметра
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, ParameterChangedAnnouncerEventArgs>
            ParameterChanged;

        /// <summary>
        /// Событие, возникающее при изменении связи
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, LinkChangedAnnouncerEventArgs> 
            LinkChanged;

        /// <summary>
        /// Событие, возникающее при удалении объекта
        /// </summary>
        public event ChangesAnnouncerEventHandler<TechnologicalProcess, ChangesAnnouncerEventArgs>
            Deleted;

        /// <summary>
        /// Subscribing through the IChangesAnnouncer interface adds the handler to
        /// changesBegunHandler and not to the public ChangesBegun event. The two lists are
        /// separate, so a handler added both ways runs twice. The five accessors below follow the
        /// same pattern.
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesBegunAnnouncerEventArgs> IChangesAnnouncer.ChangesBegun
        {
            add { this.changesBegunHandler += value; }
            remove { this.changesBegunHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> IChangesAnnouncer.ChangesCanceled
        {
            add { this.changesCanceledHander += value; }
            remove { this.changesCanceledHander -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, SavedAnnouncerEventArgs> IChangesAnnouncer.Saved
        {
            add { this.savedHandler += value; }
            remove { this.savedHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, ParameterChangedAnnouncerEventArgs> IChangesAnnouncer.ParameterChanged
        {
            add { this.parameterChangedHandler += value; }
            remove { this.parameterChangedHandler -= value; }
        }

        event ChangesAnnouncerEventHandler<ReferenceObject, LinkChangedAnnouncerEventArgs> IChangesAnnouncer.LinkChanged
        {
            add { this.linkChangedHandler += value; }
            remove { this.linkChangedHandler -= value; }
        }

        /// <summary>
        /// Only RaiseDeleted invokes these handlers. None of the overrides in this class calls
        /// RaiseDeleted.
        /// </summary>
        event ChangesAnnouncerEventHandler<ReferenceObject, ChangesAnnouncerEventArgs> IChangesAnnouncer.Deleted
        {
            add { this.deletedHandler += value; }
            remove { this.deletedHandler -= value; }
        }

        #endregion
        /// <summary>
        /// Создаёт объект технологического процесса
        /// </summary>
        /// <param name="reference">Справочник технологических процессов</param>
        internal TechnologicalProcess(TechnologicalProcessReference reference) : base(reference)
        { }

        #region Properties
        /// <summary>
        /// Получить тип объекта
        /// </summary>
        public new TechnologicalProcessType Class
        {
            // This is a direct cast of the base Class. If the object's class is not a
            // TechnologicalProcessType, reading this property throws InvalidCastException.
            get { return (TechnologicalProcessType)base.Class; }
        }

        /// <summary>
        /// There is no locking, so two threads reading this for the first time at once could each
        /// create a receiver. The one stored last is the one kept.
        /// </summary>
        public CADValuesReceiver SketchValuesReceiver
        {
            get
            {
                if (sketchValuesReceiver == null)
                    sketchValuesReceiver = new CADValuesReceiver(() => LinkedSketch);

                return sketchValuesReceiver;
            }
        }

        /// <summary>
        /// Lazily creates the CAD object receiver over the same LinkedSketch delegate. The explicit
        /// ITechnologicalObjectSketchProvider.CADObjectReceiver member returns this instance.
        /// </summary>
        public CADObjectReceiver CADObjectReciever
        {
            get
            {
                if (_cadObjectReciever == null)
                    _cadObjectReciever = new CADObjectReceiver(() => LinkedSketch);

                return _cadObjectReciever;
            }
        }

        /// <summary>
        /// Получить связанный файл эскиза
        /// </summary>
        public FileObject LinkedSketch
        {
            // The sketch is read through the TPLinksFile group. It is null when that group is
            // absent or nothing is linked. The direct cast throws if the linked object is not a
            // FileObject.
            get { return (FileObject)TPLinksFile?.LinkedObject; }
        }

        /// <summary>
        /// Get one-to-one link with the document
        /// </summary>
        public OneToOneLink TPLinksFile
        {
            get
            {
                // Checking LinkGroups.Contains before using the indexer makes the getter return
                // null instead of indexing a group that is not in this object's link set. Every
                // group getter below uses the same pattern, so callers must handle null.
                return Links.ToOne.LinkGroups.Contains(OneToOneGroups.TPLinksFile)
                    ? Links.ToOne[OneToOneGroups.TPLinksFile]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with cover processes
        /// </summary>
        public OneToManyRelation CoverGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPCovers)
                    ? Links.ToMany[OneToManyGroups.TPCovers]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with TP equipment
        /// </summary>
        public OneToManyRelation EquipmentGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPEquipment)
                    ? Links.ToMany[OneToManyGroups.TPEquipment]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with supporting documents
        /// </summary>
        public OneToManyRelation InstructionGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPManuals)
                    ? Links.ToMany[OneToManyGroups.TPManuals]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with technological materials
        /// </summary>
        public OneToManyRelation MaterialGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPMaterials)
                    ? Links.ToMany[OneToManyGroups.TPMaterials]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with TP Operations
        /// </summary>
        public OneToManyRelation OperationGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPOperations)
                    ? Links.ToMany[OneToManyGroups.TPOperations]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with TP preparation surface
        /// </summary>
        public OneToManyRelation SurfaceGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPSurfaces)
                    ? Links.ToMany[OneToManyGroups.TPSurfaces]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with technological conditions
        /// </summary>
        public OneToManyRelation TechnicalConditionGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPConditions)
                    ? Links.ToMany[OneToManyGroups.TPConditions]
                    : null;
            }
        }

        /// <summary>
        /// One-to-many relationship group with TP additional parameters
        /// </summary>
        public OneToManyRelation TPAddParameters
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPAddParameters)
                    ? Links.ToMany[OneToManyGroups.TPAddParameters]
                    : null;
            }
        }

        /// <summary>
        /// Returns a technological operation
        /// </summary>
        public TechnologicalOperationReference OperationReferenceInstance
        {
            // The null from a missing operations group passes through the ?. operator, so this
            // returns null rather than throwing. A non-null LinkReference of another type would
            // make the cast throw. Each typed child reference below works the same way over its
            // own group.
            get { return (TechnologicalOperationReference)OperationGroup?.LinkReference; }
        }

        /// <summary>
        /// Returns a technological material
        /// </summary>
        public TechnologicalProcessMaterialReference TPMaterialReferenceInstance
        {
            get { return (TechnologicalProcessMaterialReference)MaterialGroup?.LinkReference; }
        }

        /// <summary>
        /// Returns a TP equipment
        /// </summary>
        public TechnologicalProcessEquipmentReference TPEquipmentReferenceInstance
        {
            get { return (TechnologicalProcessEquipmentReference)EquipmentGroup?.LinkReference; }
        }

        /// <summary>
        /// Returns a technological support document
        /// </summary>
        public TechnologicalProcessInstructionReference TPInstructionReferenceInstance
        {
            get { return (TechnologicalProcessInstructionReference)InstructionGroup?.LinkReference; }
        }

        /// <summary>
        /// Returns a supporting TP document
        /// </summary>
        public TechnologicalProcessCoverReference TPCoverReferenceInstance
        {
            get 
            { 
                return (TechnologicalProcessCoverReference)CoverGroup?.LinkReference;
            }
        }

        /// <summary>
        /// Returns a technological preparation condition
        /// </summary>
        public TechnologicalProcessConditionReference TPTechnicalConditionReferenceInstance
        {
            get 
            { 
                return (TechnologicalProcessConditionReference)TechnicalConditionGroup?.LinkReference;
            }
        }

        /// <summary>
        /// Returns the technological preparation surface
        /// </summary>
        public TechnologicalProcessSurfaceReference TPSurfaceReferenceInstance
        {
            get 
            { 
                return (TechnologicalProcessSurfaceReference)SurfaceGroup?.LinkReference;
            }
        }

        /// <summary>
        /// Returns a TP additional parameter
        /// </summary>
        public TechnologicalProcessAdditionalParameterReference TPAdditionalParameterReferenceInstance
        {
            get 
            { 
                return (TechnologicalProcessAdditionalParameterReference)TPAddParameters?.LinkReference;
            }
        }

        /// <summary>
        /// Denotation (obsolete)
        /// </summary>
        [Obsolete("Use property Name.")]
        public StringParameter TPCode
        {
            // TPCode and Denotation read the same Guid key, so both return the same parameter
            // object. A write through either one is seen by the other.
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.TPCode]; }
        }

        /// <summary>
        /// Denotation
        /// </summary>
        public StringParameter Denotation
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.TPCode]; }
        }

        /// <summary>
        /// Type of use
        /// </summary>
        public Int32Parameter ApplyType
        {
            // Each parameter getter indexes ParameterValues by Guid and casts directly. A
            // parameter whose runtime type differs from the declared one makes the getter throw
            // InvalidCastException.
            get { return (Int32Parameter)ParameterValues[TechnologicalProcessParameters.ApplyType]; }
        }

        /// <summary>
        /// Work Category
        /// </summary>
        public StringParameter ControlGroup
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.ControlGroup]; }
        }

        /// <summary>
        /// Work Type
        /// </summary>
        public StringParameter ControlType
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.ControlType]; }
        }

        /// <summary>
        /// Packet number of the main document
        /// </summary>
        public StringParameter DocPackageNum
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.DocPackageNum]; }
        }

        /// <summary>
        /// Packet number of the reference document
        /// </summary>
        public StringParameter RefPackageNum
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.RefPackageNum]; }
        }

        /// <summary>
        /// Grade
        /// </summary>
        public Int32Parameter ControlRate
        {
            get { return (Int32Parameter)ParameterValues[TechnologicalProcessParameters.ControlRate]; }
        }

        /// <summary>
        /// Quality
        /// </summary>
        public StringParameter Kvalitet
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.Kvalitet]; }
        }

        /// <summary>
        /// Addition, %
        /// </summary>
        public DoubleParameter AddVol
        {
            get { return (DoubleParameter)ParameterValues[TechnologicalProcessParameters.AddVol]; }
        }

        /// <summary>
        /// The yield coefficient
        /// </summary>
        public DoubleParameter OutKoef
        {
            get { return (DoubleParameter)ParameterValues[TechnologicalProcessParameters.OutKoef]; }
        }

        /// <summary>
        /// Is there a current TP record
        /// </summary>
        public BooleanParameter IsActual
        {
            get { return (BooleanParameter)ParameterValues[TechnologicalProcessParameters.IsActual]; }
        }

        /// <summary>
        /// Letter
        /// </summary>
        public StringParameter Litera
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.Litera]; }
        }

        /// <summary>
        /// Piece time
        /// </summary>
        public DoubleParameter SumPieceTime
        {
            get { return (DoubleParameter)ParameterValues[TechnologicalProcessParameters.SumPieceTime]; }
        }

        /// <summary>
        /// Setup time
        /// </summary>
        public DoubleParameter SumPrepTime
        {
            get { return (DoubleParameter)ParameterValues[TechnologicalProcessParameters.SumPrepTime]; }
        }

        /// <summary>
        /// Asset launch quantity
        /// </summary>
        public Int32Parameter AmountAtLaunch
        {
            get { return (Int32Parameter)ParameterValues[TechnologicalProcessParameters.AmountAtLaunch]; }
        }

        /// <summary>
        /// Get one-to-one link with the unit of measurement of the piece time
        /// </summary>
        public OneToOneLink TPSumPieceTimeLinksUnit
        {
            get
            {  
                return Links.ToOne.LinkGroups.Contains(OneToOneGroups.TPSumPieceTimeLinksUnit)
                    ? Links.ToOne[OneToOneGroups.TPSumPieceTimeLinksUnit]
                    : null;
            }
        }

        /// <summary>
        /// Piece time unit
        /// </summary>
        public Unit TPSumPieceTimeUnit
        {
            // This is null when the unit link group is absent or no unit is linked.
            // SumTimeByOperations then falls back to the unit in SumPieceTime's ParameterInfo. The
            // private setter does nothing when the group is absent.
            get { return (Unit)TPSumPieceTimeLinksUnit?.LinkedObject; }
            private set { TPSumPieceTimeLinksUnit?.SetLinkedObject(value); }
        }

        /// <summary>
        /// Get one-to-one link to preparation time unit
        /// </summary>
        public OneToOneLink TPSumPrepTimeLinksUnit
        {
            get
            {
                return Links.ToOne.LinkGroups.Contains(OneToOneGroups.TPSumPrepTimeLinksUnit)
                    ? Links.ToOne[OneToOneGroups.TPSumPrepTimeLinksUnit]
                    : null;
            }
        }

        /// <summary>
        /// Setup time unit
        /// </summary>
        public Unit TPSumPrepTimeUnit
        {
            // This is the setup-time counterpart of TPSumPieceTimeUnit and has the same null
            // behaviour. SumTimeByOperations relies on it for the SumPrepTime total.
            get { return (Unit)TPSumPrepTimeLinksUnit?.LinkedObject; }
            private set { TPSumPrepTimeLinksUnit?.SetLinkedObject(value); }
        }

        /// <summary>
        /// Gets the prototype of the current technological process
        /// </summary>
        public TechnologicalProcess TPPrototype
        {
            get
            {
                ReferenceObject lookupObject;
                // TryGetObject reports whether the prototype link produced an object. When it
                // reports false, the getter returns null before any cast is attempted.
                if (TryGetObject(OneToOneGroups.TPPrototype, out lookupObject) == false)
                    return null;

                // The as-cast also returns null when the prototype link holds an object that is
                // not a TechnologicalProcess. Callers therefore cannot tell "no prototype" apart
                // from "prototype of another kind".
                return lookupObject as TechnologicalProcess;
            }
        }

        /// <summary>
        /// One-to-many relationship group with completion macros
        /// </summary>
        public OneToManyRelation MacrosGroup
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.TPMacros)
                    ? Links.ToMany[OneToManyGroups.TPMacros]
                    : null;
            }
        }

        /// <summary>
        /// Produced DSE group
        /// </summary>
        public OneToManyRelation ProducedDSE
        {
            get
            {
                return Links.ToMany.LinkGroups.Contains(OneToManyGroups.ProducedDSE)
                    ? Links.ToMany[OneToManyGroups.ProducedDSE]
                    : null;
            }
        }

        /// <summary>
        /// Produced DSE reference
        /// </summary>
        public NomenclatureReference ProducedDSEReference
        {
            // This uses an as-cast, so a link reference of another type gives null instead of
            // throwing. That differs from the direct casts used by the other typed references.
            get { return ProducedDSE?.LinkReference as NomenclatureReference; }
        }

        /// <summary>
        /// Roughness class
        /// </summary>
        public StringParameter RoughnessClass
        {
            get { return (StringParameter)ParameterValues[TechnologicalProcessParameters.RoughnessClass]; }
        }

        /// <summary>
        /// Mass of the produced DSE
        /// </summary>
        public TechnologicalProcessMassParameter DseMass 
        {
            // The cast holds because ObjectParameters.CreateParameter creates a
            // TechnologicalProcessMassParameter for exactly this Guid.
            get { return (TechnologicalProcessMassParameter)ParameterValues[TechnologicalProcessParameters.DseMass]; }
        }
        #endregion

        #region Public members

        /// <summary>
        /// Gets the mass of the product being created (object of DSE type)
        /// </summary>
        /// <returns>Mass of the created product</returns>
        public double? GetDseMass()
        {
            // ProducedDSE is dereferenced without a null check, so the ProducedDSE group must be
            // present in the link set. Reload fetches the linked objects again on every call, so
            // the result follows the current links rather than a cached list.
            ProducedDSE.Objects.Reload();

            // Only the first linked object is considered. With several produced items linked, the
            // rest are ignored. When the first one is not a NomenclatureObject, the method returns
            // null, just as it does when nothing is linked.
            if (ProducedDSE.Objects.CountLoaded > 0)
            {
                NomenclatureObject receiveObj = ProducedDSE.Objects.FirstOrDefault() as NomenclatureObject;
                if (receiveObj != null)
                {
                    return receiveObj.Mass;
                }
            }

            return null;
        }

        /// <summary>
        /// Autogenerated operation designations
        /// </summary>
        public void AutoNumerate()
        {
            // Records whether a caller already holds a change session on this process. If so, no
            // new session is opened, and at the end ApplyChanges is called instead of EndChanges,
            // which leaves the caller's session open for the caller to close.
            bool topLevelChanges = Changing;

            if (!topLevelChanges)
                BeginChanges(true);
            try
            {
                // When the operations group is absent, nothing is renumbered, but the session
                // handling below still runs and closes or applies as usual.
                if (OperationReferenceInstance != null)
                {
                    OperationReferenceInstance.Objects.Load();
                    if (OperationReferenceInstance.Objects.CountLoaded > 0)
                    {
                        // Both intervals come from TechnologyOrderManagementUtilities. If they
                        // were 10 and 5, three operations would get orders 10, 20 and 30, and the
                        // steps inside each operation would get 5, 10, 15 and so on, restarting
                        // for every operation.
                        int operationInterval = TechnologyOrderManagementUtilities.OperationInterval;
                        int stepInterval = TechnologyOrderManagementUtilities.StepInterval;
                        int operationOrder = operationInterval;
                        // Orders are assigned in the sequence in which Objects enumerates after
                        // Load. Any existing gaps or irregular values are replaced by evenly
                        // spaced ones in that sequence.
                        foreach (TechnologicalOperation operation in OperationReferenceInstance.Objects)
                        {
                            // A session is opened only if the operation is not already changing.
                            // EndChanges below still runs for every operation, including one that
                            // was already in a session before this call.
                            if (!operation.Changing)
                                operation.BeginChanges(true);
                            try
                            {
                                // Order is written only when it differs, so unchanged operations
                                // get no field write. The operation itself is still put through
                                // BeginChanges and EndChanges.
                                if (operation.SystemFields.Order != operationOrder)
                                    operation.SystemFields.Order = operationOrder;
                                // The counter moves on whether or not a write happened, so each
                                // operation's order depends only on its position in the
                                // enumeration.
                                operationOrder = operationOrder + operationInterval;


                                if (operation.StepReferenceInstance != null)
                                {
                                    operation.StepReferenceInstance.Objects.Load();

                                    if (operation.StepReferenceInstance.Objects.CountLoaded > 0)
                                    {
                                        // The step counter restarts for each operation. Step
                                        // orders are therefore unique only within their own
                                        // operation.
                                        int stepOrder = stepInterval;
                                        foreach (TechnologicalStep step in operation.StepReferenceInstance.Objects)
                                        {
                                            // Unlike operations, a step is opened for changes only
                                            // when its order actually differs. Steps that are
                                            // already numbered correctly are never put in a change
                                            // state.
                                            if (step.SystemFields.Order != stepOrder)
                                            {
                                                if (!step.Changing)
                                                    step.BeginChanges(true);
                                                try
                                                {
                                                    step.SystemFields.Order = stepOrder;
                                                    step.EndChanges();
                                                }
                                                catch
                                                {
                                                    // A failure cancels this step's changes and
                                                    // rethrows. The catch blocks at the operation and
                                                    // process levels then cancel those sessions as well.
                                                    // Steps and operations already ended earlier in the
                                                    // loops are not touched by these cancels.
                                                    step.CancelChanges();
                                                    throw;
                                                }
                                            }
                                            stepOrder = stepOrder + stepInterval;
                                        }
                                    }
                                }
                                operation.EndChanges();
                            }
                            catch
                            {
                                operation.CancelChanges();
                                throw;
                            }
                        }
                    }
                }
                // EndChanges closes the session opened at the top of this method. ApplyChanges is
                // used when the caller owns the session, so the caller can still end or cancel it.
                if (!topLevelChanges)
                    EndChanges();
                else
                    ApplyChanges();
            }
            catch
            {
                // This runs whether or not the session was opened here. An exception therefore
                // cancels the session of an outer caller as well.
                CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// Summarize TP operation time based on operations available in TP
        /// </summary>
        public void SumTimeByOperations()
        {
            // Both totals are kept in the process's own units, chosen just below. They start at
            // zero, so a process without operations ends with both times set to zero.
            double totalPieceTime = 0.0;
            double totalPrepTime = 0.0;

            // The process unit is the linked unit if one is present, otherwise the parameter's
            // declared unit. Either choice may still be null, and that is handled when each value
            // is added.
            Unit sumPTCardUnit = TPSumPieceTimeUnit == null ? SumPieceTime.ParameterInfo.Unit : TPSumPieceTimeUnit;
            Unit sumPrTCardUnit = TPSumPrepTimeUnit == null ? SumPrepTime.ParameterInfo.Unit : TPSumPrepTimeUnit;

            var tpOpers = OperationReferenceInstance;
            if (tpOpers != null)
            {
                tpOpers.Objects.Load();
                if (tpOpers.Objects.CountLoaded > 0)
                {
                    Unit operPTCardUoM;
                    Unit operPrTCardUoM;
                    foreach (TechnologicalOperation operation in tpOpers.Objects)
                    {
                        // Each operation's unit is chosen by the same rule as the process unit:
                        // its linked unit first, then its parameter's declared unit.
                        operPTCardUoM = operation.TPOperPieceTimeUnit == null ? operation.PieceTime.ParameterInfo.Unit : operation.TPOperPieceTimeUnit;
                        operPrTCardUoM = operation.TPOperPrepTimeUnit == null ? operation.PrepTime.ParameterInfo.Unit : operation.TPOperPrepTimeUnit;

                        // If either unit is null, the operation's value is added as it stands. For
                        // example, piece times of 4 and 6 with no units give a total of 10.
                        // Otherwise the value is passed to Convert on the process unit, together
                        // with the operation's unit, before it is added.
                        totalPieceTime += (sumPTCardUnit == null ||
                                           operPTCardUoM == null) ?
                                            operation.PieceTime.Value :
                                            sumPTCardUnit.Convert(operation.PieceTime.Value, operPTCardUoM);

                        // Setup time is summed with the same unit rule, independently of piece
                        // time. One total can therefore be converted while the other is added raw.
                        totalPrepTime += (sumPrTCardUnit == null ||
                                          operPrTCardUoM == null) ?
                                            operation.PrepTime.Value :
                                            sumPrTCardUnit.Convert(operation.PrepTime.Value, operPrTCardUoM);
                    }
                }
            }

            // A value is written only when it differs. This avoids a parameter change, and the
            // ParameterChanged events that OnParameterChanged raises, when the total is already
            // correct. No change session is opened here, so any session this write needs must
            // already be open.
            if (SumPieceTime.Value != totalPieceTime)
                SumPieceTime.Value = totalPieceTime;

            if (SumPrepTime.Value != totalPrepTime)
                SumPrepTime.Value = totalPrepTime;
        }

        /// <summary>
        /// Renumbers all TP operation settings
        /// </summary>
        public void ResetChildrenOperationsOrders()
        {
            // Reload fetches the operations again before renumbering. Each operation is then
            // opened, reset through ResetSerialNumber and ended on its own, so each one is
            // committed separately. Unlike AutoNumerate, BeginChanges is called here without
            // checking Changing.
            OperationReferenceInstance.Objects.Reload();
            foreach (TechnologicalOperation operation in OperationReferenceInstance.Objects)
            {
                operation.BeginChanges(true);
                operation.ResetSerialNumber();
                operation.EndChanges();
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Create parameters.
        /// </summary>
        /// <returns>Parameters.</returns>
        protected override ReferenceObjectParameters CreateParameters()
        {
            // Returning the nested ObjectParameters is what makes the DseMass parameter a
            // TechnologicalProcessMassParameter instead of the default type.
            return new ObjectParameters(this);
        }

        /// <summary>
        /// On begin changes.
        /// </summary>
        /// <param name="isAdded">Is added.</param>
        protected override void OnBeginChanges(bool isAdded)
        {
            // The base runs first, and then a newly added object is filled with defaults. Events
            // are raised only after that, so ChangesBegun handlers see the initialised values.
            base.OnBeginChanges(isAdded);
            if (isAdded)
            {
                // Name and denotation are copied only for the singular-process class or the class
                // with the TechnologyProcessType Guid. Other process classes skip this copy but
                // still get the unit links set below.
                if(Class.IsSingularTechnologyProcess ||
                   Class.Guid == TechnologyClasses.TechnologyProcessType)
                {
                    // The copy happens only when the object is being created inside a ProducedDSE
                    // link. In that case the master object is the produced item, and its name and
                    // denotation become the new process's own.
                    if (Reference.LinkInfo != null && 
                        Reference.LinkInfo.LinkGroup.Guid == OneToManyGroups.ProducedDSE)
                    {
                        if (Reference.LinkInfo.MasterObject is NomenclatureObject)
                        {
                            NomenclatureObject produceDSE = Reference.LinkInfo.MasterObject as NomenclatureObject;
                            Name.Value = produceDSE.Name.GetString();
                            Denotation.Value = produceDSE.Denotation.GetString();
                        }
                    }
                }

                // For every newly added object, both time-unit links are set to the parameters'
                // declared units, so new records start with explicit units. These getters are
                // dereferenced directly, so both one-to-one groups must be in the link set when an
                // object is added.
                TPSumPrepTimeLinksUnit.SetLinkedObject(SumPrepTime.ParameterInfo.Unit);
                TPSumPieceTimeLinksUnit.SetLinkedObject(SumPieceTime.ParameterInfo.Unit);
            }

            // The bool is turned into event arguments through an explicit conversion on
            // ChangesBegunAnnouncerEventArgs. The same conversion pattern is used for saving and
            // parameter changes below.
            RaiseChangesBegun((ChangesBegunAnnouncerEventArgs)isAdded);
        }

        /// <summary>
        /// On cancel changes.
        /// </summary>
        /// <param name="isAdded">Is added.</param>
        /// <param name="prototype">Prototype.</param>
        protected override void OnCancelChanges(bool isAdded, ReferenceObject prototype)
        {
            base.OnCancelChanges(isAdded, prototype);

            // Cancellation is announced after the base has processed the cancel. The default null
            // arguments are replaced with ChangesAnnouncerEventArgs.Empty.
            RaiseChangesCanceled();
        }

        /// <summary>
        /// On save.
        /// </summary>
        /// <param name="isAdded">Is added.</param>
        protected override void OnSave(bool isAdded)
        {
            base.OnSave(isAdded);

            // The Saved event is raised only after the base save has run. A handler that throws
            // therefore does not stop the save itself.
            RaiseSaved((SavedAnnouncerEventArgs)isAdded);
        }

        /// <summary>
        /// On parameter changed.
        /// </summary>
        /// <param name="p">P.</param>
        /// <param name="oldValue">Old value.</param>
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            // The changed parameter is converted into the event arguments. The old value is passed
            // to the base only and does not reach these subscribers.
            RaiseParameterChanged((ParameterChangedAnnouncerEventArgs)p);
        }

        /// <summary>
        /// On link changed.
        /// </summary>
        /// <param name="link">Link.</param>
        /// <param name="addedObject">Added object.</param>
        /// <param name="removedObject">Removed object.</param>
        protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            base.OnLinkChanged(link, addedObject, removedObject);

            // A new arguments object is built from the link, the added object and the removed
            // object. Either object may be null, depending on what the base passes for the change.
            RaiseLinkChanged(new LinkChangedAnnouncerEventArgs(link, addedObject, removedObject));
        }
        #endregion

        #region Methods

        /// <summary>
        /// Raises the changes begun event.
        /// </summary>
        /// <param name="args">Changes begun event arguments.</param>
        protected void RaiseChangesBegun
            (ChangesBegunAnnouncerEventArgs args = null)
        {
            // Every Raise method has the same shape: the public typed event is invoked first, then
            // the interface-level handlers. Null arguments are replaced with the type's Empty
            // instance, so handlers never receive null.
            if (ChangesBegun != null)
                ChangesBegun(this, args ?? ChangesBegunAnnouncerEventArgs.Empty);

            if (this.changesBegunHandler != null)
                this.changesBegunHandler(this, args ?? ChangesBegunAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Raises the changes canceled event.
        /// </summary>
        /// <param name="args">Changes canceled event arguments.</param>
        protected void RaiseChangesCanceled
            (ChangesAnnouncerEventArgs args = null)
        {
            if (ChangesCanceled != null)
                ChangesCanceled(this, args ?? ChangesAnnouncerEventArgs.Empty);

            if (this.changesCanceledHander != null)
                this.changesCanceledHander(this, args ?? ChangesAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Raises the saved event.
        /// </summary>
        /// <param name="args">Saved event arguments.</param>
        protected void RaiseSaved
            (SavedAnnouncerEventArgs args = null)
        {
            if (Saved != null)
                Saved(this, args ?? SavedAnnouncerEventArgs.Empty);

            if (this.savedHandler != null)
                this.savedHandler(this, args ?? SavedAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Raises the parameter changed event.
        /// </summary>
        /// <param name="args">Parameter changed event arguments.</param>
        protected void RaiseParameterChanged
            (ParameterChangedAnnouncerEventArgs args)
        {
            // This overload has no default value, but a null passed explicitly is still replaced
            // with ParameterChangedAnnouncerEventArgs.Empty.
            if (ParameterChanged != null)
                ParameterChanged(this, args ?? ParameterChangedAnnouncerEventArgs.Empty);

            if (this.parameterChangedHandler != null)
                this.parameterChangedHandler(this, args ?? ParameterChangedAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Raises the link changed event.
        /// </summary>
        /// <param name="args">Link changed event arguments.</param>
        protected void RaiseLinkChanged
            (LinkChangedAnnouncerEventArgs args)
        {
            if (LinkChanged != null)
                LinkChanged(this, args ?? LinkChangedAnnouncerEventArgs.Empty);

            if (this.linkChangedHandler != null)
                this.linkChangedHandler(this, args ?? LinkChangedAnnouncerEventArgs.Empty);
        }

        /// <summary>
        /// Raises the deleted event.
        /// </summary>
        /// <param name="args">Deleted event arguments.</param>
        protected void RaiseDeleted
            (ChangesAnnouncerEventArgs args = null)
        {
            // RaiseDeleted is protected and has no caller in this class. Deleted subscribers are
            // notified only if other code calls it.
            if (Deleted != null)
                Deleted(this, args ?? ChangesAnnouncerEventArgs.Empty);

            if (this.deletedHandler != null)
                this.deletedHandler(this, args ?? ChangesAnnouncerEventArgs.Empty);
        }
        #endregion
        #region Constants
        /// <summary>
        /// Values of parameters of "Technology process" reference object.
        /// </summary>
        public static class TechnologicalProcessParameters
        {
            /// <summary>
            /// Denotation
            /// </summary>
            public static readonly Guid TPCode = 
                new Guid("C0D3D63B-E1AA-422E-ABB7-27C8AB0E0B3E");
            /// <summary>
            /// Type of use
            /// </summary>
            public static readonly Guid ApplyType = 
                new Guid("E346DE3A-98DE-42E1-BC77-F697A333C4B0");
            /// <summary>
            /// Category of work
            /// </summary>
            public static readonly Guid ControlGroup = 
                new Guid("79F472B9-F8C2-4314-A70D-CEB20122BDA5");
            /// <summary>
            /// Type of work
            /// </summary>
            public static readonly Guid ControlType = 
                new Guid("DA2A1461-14D1-4F9C-834C-1CC379173941");
            /// <summary>
            /// Packet number of the main document
            /// </summary>
            public static readonly Guid DocPackageNum = 
                new Guid("CB55EA46-5BF6-4B0B-878A-21E7C5B9C8AA");
            /// <summary>
            /// Number of the batch of the reference document
            /// </summary>
            public static readonly Guid RefPackageNum = 
                new Guid("81F8FCBB-2742-4C9E-8F68-4CF68F4F1CB7");
            /// <summary>
            /// Grade
            /// </summary>
            public static readonly Guid ControlRate = 
                new Guid("D871F52E-3F3A-4F7B-9184-ACCD102A0236");
            /// <summary>
            /// Quality
            /// </summary>
            public static readonly Guid Kvalitet = 
                new Guid("77919834-5604-407E-AB94-D5E78C85C841");
            /// <summary>
            /// Addition, %
            /// </summary>
            public static readonly Guid AddVol = 
                new Guid("2795F050-7A95-406A-90B3-071257008CEE");
            /// <summary>
            /// Yield factor
            /// </summary>
            public static readonly Guid OutKoef = 
                new Guid("F447667A-7C5F-42DB-91AF-B46742511554");
            /// <summary>
            /// Is the record of the TP up to date?
            /// </summary>
            public static readonly Guid IsActual = 
                new Guid("37924B0F-631E-494B-87B5-D2BEC270D001");
            /// <summary>
            /// Letter
            /// </summary>
            public static readonly Guid Litera = 
                new Guid("84392848-7197-4AA0-94E7-CB04FAF033EA");
            /// <summary>
            /// Piece Time
            /// </summary>
            public static readonly Guid SumPieceTime = 
                new Guid("F9B31ED8-2A45-4056-A4E2-17120236AF79");
            /// <summary>
            /// Setup time
            /// </summary>
            public static readonly Guid SumPrepTime = 
                new Guid("055753B2-A1E0-4DC4-87C8-60A56D369C77");
            /// <summary>
            /// Roughness class
            /// </summary>
            public static readonly Guid RoughnessClass =
                new Guid("D5F0DFE5-21FA-43B9-9128-CF334D0A3DED");
            /// <summary>
            /// Mass of the product itself
            /// </summary>
            public static readonly Guid DseMass =
                new Guid("c9412cb2-8272-4c34-9009-acef22cd7d9a");
            /// <summary>
            /// Asset launch quantity
            /// </summary>
            public static readonly Guid AmountAtLaunch =
                new Guid("11418f65-7a3c-4033-831d-31fe71701122");
            /// <summary>
            /// Tolerance group
            /// </summary>
            public static readonly Guid ToleranceGroup =
                new Guid("93a85df3-d624-4da6-adbe-5db512db929d");
            /// <summary>
            /// Processing type
            /// </summary>
            public static readonly Guid ProcessingType =
                new Guid("28baf71a-28b3-44bc-af71-1a3dd10603d9");
        }

        /// <summary>
        /// One-To-One links of "Technology process" reference object.
        /// </summary>
        public static class OneToOneGroups
        {
            /// <summary>
            /// Группа Связь на документ-файл
            /// </summary>
            public static readonly Guid TPLinksFile =
                new Guid("13CB03D0-7181-4FCA-AB44-E7F6E15FA615");
            /// <summary>
            /// Группа Связь на документ-инструкцию
            /// </summary>
            public static readonly Guid TPInstructionLinksFile =
                new Guid("E705E9F2-4C56-43F5-BE1F-008EDC123208");
            /// <summary>
            /// Группа Связь на документ-файл
            /// </summary>
            public static readonly Guid TPEquipmentLinksFile =
                new Guid("0A082280-7740-4BAC-BD16-C03E993703EA");
            /// <summary>
            /// Группа Связь на документ-файл
            /// </summary>
            public static readonly Guid TPSurfaceLinksFile =
                new Guid("3DF86A0B-CD14-48F6-9819-D4D505D4E9E9");
            /// <summary>
            /// Группа Связь на единицу измерения штучного времени
            /// </summary>
            public static readonly Guid TPSumPieceTimeLinksUnit = 
                new Guid("AB7C9BE3-F31E-40B5-9204-035A74A1BDF0");
            /// <summary>
            /// Группа Связь на единицу измерения подготовительного времени
            /// </summary>
            public static readonly Guid TPSumPrepTimeLinksUnit =
                new Guid("44AED101-C8D9-4774-85A5-F2E4C2C8D36C");
            /// <summary>
            /// Группа Связь на прототип
            /// </summary>
            public static readonly Guid TPPrototype =
                new Guid("95A2E9E4-25C9-4184-A178-712F137C373B");
            /// <summary>
            /// Группа Связь на файл эскиза
            /// </summary>
            public static readonly Guid SketchFile = new Guid("9bc695f9-fa6f-4bfd-bc6f-9229b75938da");

            /// <summary>
            /// Product structure group (is used for a product with a lot of specifications)
            /// </summary>
            public static readonly Guid ProductStructure = new Guid("2391da47-2718-44b4-9c20-1965ee2b811b");
            /// <summary>
            /// Common technological process group (is used for a product with a lot of specifications)
            /// </summary>
            public static readonly Guid CommonTechnologicalProcess = new Guid("67cf0f66-89c7-4a76-8dfc-ae35ec8a7cc4");
        }

        /// <summary>
        /// One-To_Many links of "Technology process" reference object.
        /// </summary>
        public static class OneToManyGroups
        {
            /// <summary>
            /// These Guids key the one-to-many group getters above. Each getter checks that its
            /// group is in the link set before indexing it.
            /// </summary>
            public static readonly Guid TPOperations = 
                new Guid("8F779DDA-4F4F-498B-A91D-2F669A6E7A93");
            public static readonly Guid TPCovers =
                new Guid("AAC53133-7A59-4787-82C8-214979869704");
            public static readonly Guid TPEquipment = 
                new Guid("B8C0752F-3AD0-400C-8AE1-3172F1D31C51");
            public static readonly Guid TPManuals =
                new Guid("B8820471-3F5C-430C-B963-889DD1446538");
            public static readonly Guid TPConditions =
                new Guid("B5CE4885-D89F-41CB-ADE6-4136C451EB06");
            public static readonly Guid TPSurfaces =
                new Guid("8E123453-2A1E-4B25-8328-1BF442085642");
            public static readonly Guid TPMaterials =
                new Guid("49749F3F-C7BB-4E55-9914-3389B1D04B56");
            public static readonly Guid TPAddParameters =
                new Guid("D38E9E9C-53E0-402D-8E49-1CC4163EC32A");
            public static readonly Guid TPMacros =
                new Guid("04CF5A2F-7A39-41A9-943D-9BDFD81D9B74");
            public static readonly Guid ProducedDSE =
                new Guid("E1E8FA07-6598-444D-8F57-3CFD1A3F4360");
            public static readonly Guid TechnologicalProcessMaterials =
                new Guid("bbdc2edb-55b8-4eb6-bdd8-e9d6397bc83c");
        }

        #endregion

        /// <summary>
        /// Object TP Object Parameters "Technology process".
        /// </summary>
        class ObjectParameters : ReferenceObjectParameters
        {
            /// <summary>
            /// Инициализирует новый экземпляр класса ObjectParameters, используя параметры владельца.
            /// </summary>
            /// <param name="owner">Параметры владельца.</param>
            public ObjectParameters(TechnologicalProcess owner) : base(owner)
            { }

            /// <summary>
            /// Создает параметр автоматически, в зависимости от типа.
            /// </summary>
            /// <param name="info">Параметры параметра.</param>
            /// <returns>Параметр.</returns>
            protected override Parameter CreateParameter(ParameterInfo info)
            {
                // Only the DseMass Guid gets a custom parameter type. Every other parameter is
                // created by the base with its default type.
                if (info.Guid == TechnologicalProcessParameters.DseMass)
                {
                    return new TechnologicalProcessMassParameter(this, info);
                }

                return base.CreateParameter(info);
            }
        }

        #region Non-relevant methods

        /// <summary>
        /// Gets a string representation.
        /// </summary>
        /// <returns>String representation.</returns>
        protected override string ToStringBase()
        {
            // New objects, and objects whose denotation is not yet loaded, use the base string.
            // This avoids reading Denotation, which would need that parameter.
            if (IsAdded || !ParameterValues.IsLoaded(TechnologicalProcessParameters.TPCode))
                return base.ToStringBase();

            string MainID;

            MainID = Denotation.Value;
            string name = Name.Value;

            // Name "Shaft" with denotation "123" gives "Shaft - 123". With an empty denotation the
            // result is just "Shaft", and with an empty name it is just "123".
            if (String.IsNullOrEmpty(MainID))
                return name;

            if (String.IsNullOrEmpty(name))
                return MainID;

            return name + " - " + MainID;
        }

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(Model.Technology.Common.Interfaces.ITechnologicalObjectsVisitor visitor)
        {
            //nothing to visit
        }
        #endregion

        #region ITechnologicalProcessParametersProvider Members

        string ITechnologicalProcessParametersProvider.Name
        {
            // Returning the StringParameter as a string relies on a conversion defined on the
            // parameter type. The setter writes Value, so a set through the interface raises
            // OnParameterChanged like any other edit. The members below follow the same pattern.
            get { return this.Name; }
            set { this.Name.Value = value; }
        }

        string ITechnologicalProcessParametersProvider.Denotation
        {
            get { return this.Denotation; }
            set { this.Denotation.Value = value; }
        }

        string ITechnologicalProcessParametersProvider.Letter
        {
            get { return this.Litera; }
            set { this.Litera.Value = value; }
        }

        string ITechnologicalProcessParametersProvider.RefPackageNum
        {
            get { return this.RefPackageNum; }
            set { this.RefPackageNum.Value = value; }
        }

        string ITechnologicalProcessParametersProvider.DocPackageNum
        {
            get { return this.DocPackageNum; }
            set { this.DocPackageNum.Value = value; }
        }

        int ITechnologicalProcessParametersProvider.AmountAtLaunch
        {
            get { return this.AmountAtLaunch; }
            set { this.AmountAtLaunch.Value = value; }
        }

        /// <summary>
        /// The getter always returns String.Empty and the setter discards its value. Nothing about
        /// the process changes through this member.
        /// </summary>
        string ITechnologicalProcessParametersProvider.Version { get { return String.Empty; } set { } }

        double ITechnologicalProcessParametersProvider.DseMass
        {
            get { return this.DseMass; }
            set { this.DseMass.Value = value; }
        }

        double ITechnologicalProcessParametersProvider.SumPieceTime
        {
            get { return this.SumPieceTime; }
            set { this.SumPieceTime.Value = value; }
        }

        double ITechnologicalProcessParametersProvider.SumPrepTime
        {
            get { return this.SumPrepTime; }
            set { this.SumPrepTime.Value = value; }
        }

        int ITechnologicalProcessParametersProvider.ToleranceGroup {
            // The getter always returns zero and the setter ignores its value. This holds even
            // though TechnologicalProcessParameters declares a ToleranceGroup Guid.
            get { return 0; }
            set { /* ToleranceGroup isn't used by TechnologicalProcess */ }
        }

        /// <summary>
        /// Exposes the sketch and both receivers to sketch-provider consumers. All three go through
        /// the same TPLinksFile-based LinkedSketch.
        /// </summary>
        FileObject ITechnologicalObjectSketchProvider.Sketch
        {
            get { return LinkedSketch; }
        }

        CADObjectReceiver ITechnologicalObjectSketchProvider.CADObjectReceiver
        {
            get { return CADObjectReciever; }
        }

        CADValuesReceiver ITechnologicalObjectSketchProvider.CADValuesReceiver
        {
            get { return SketchValuesReceiver; }
        }

        UserReferenceObject ITechnologicalProcessParametersProvider.ProductionUnit
        {
            // Always null, so consumers of this provider get no production unit from a
            // technological process.
            get { return null; }
        }

        IEnumerable<ITechnologicalOperationParametersProvider> ITechnologicalProcessParametersProvider.Operations
        {
            // The operations are enumerated from the reference as it stands. Nothing is loaded
            // here; LoadShedulingParameters is the member that fills the operations and their
            // related links.
            get { return this.OperationReferenceInstance.Objects; }
        }

        IEnumerable<ITechnologicalEquipmentParametersProvider> ITechnologicalProcessParametersProvider.Equipments
        {
            get { return this.TPEquipmentReferenceInstance.Objects; }
        }

        ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(string searchFilter)
        {
            // The catalog entry is used only to parse or deserialise the filter. The Filter
            // overload looks the same reference up again to run the search.
            var refInfo = Reference.Connection.ReferenceCatalog.Find(TechnologyReferences.TechnologicalEquipment);

            Filter filter = null;
            // A filter string that CodeManager recognises as XML is deserialised with the catalog
            // connection. Any other string is parsed against the reference description. A blank
            // string leaves the filter null, which produces an unlinked entry.
            if (!string.IsNullOrWhiteSpace(searchFilter))
                filter = SelroLia.DOCs.Model.References.Macros.CodeManager.IsXml(searchFilter)
                    ? Filter.Deserialize(searchFilter, refInfo.Connection)
                    : Filter.Parse(searchFilter, refInfo.Description);

            return ((ITechnologicalProcessParametersProvider)this).CreateEquipment(filter);
        }

        /// <summary>
        /// As the 2.0 elements do it: only the first catalog object that matches the filter is
        /// used; with no filter or no match the entry is created unlinked.
        /// </summary>
        ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(Filter searchFilter)
        {
            ReferenceObject stoEquipment = null;
            if (searchFilter != null)
            {
                Reference equipmentRef = Reference.Connection.ReferenceCatalog
                    .Find(TechnologyReferences.TechnologicalEquipment).CreateReference();
                // Only the first match is kept, and any further matches are ignored. If nothing
                // matches, stoEquipment stays null.
                stoEquipment = equipmentRef.Find(searchFilter, null).FirstOrDefault();
            }

            return ((ITechnologicalProcessParametersProvider)this).CreateEquipment(stoEquipment);
        }

        /// <summary>
        /// The name is copied from the catalog object into EquipStr when the link is made; any other
        /// object, or null, leaves the entry unlinked and unnamed.
        /// </summary>
        ITechnologicalEquipmentParametersProvider ITechnologicalProcessParametersProvider.CreateEquipment(ReferenceObject stoEquipment)
        {
            // An entry is always created in the process equipment reference, with the equipment
            // class, whether or not a catalog object was found.
            TechnologicalProcessEquipment equipment = TPEquipmentReferenceInstance.CreateReferenceObject(TPEquipmentReferenceInstance.Classes.GetTechnologicalProcessEquipmentClass());
            if (stoEquipment is SelroLia.DOCs.Technology.References.TechnologicalEquipmentReferenceObject linkedEquipment)
            {
                equipment.LinkedSTOObject = linkedEquipment;
                equipment.EquipStr.Value = linkedEquipment.Name;
            }

            return equipment;
        }

        IEnumerable<ITechnologicalMaterialParametersProvider> ITechnologicalProcessParametersProvider.Materials
        {
            get { return this.TPMaterialReferenceInstance.Objects; }
        }

        IEnumerable<ITechnologicalInstructionParametersProvider> ITechnologicalProcessParametersProvider.Instructions
        {
            get { return this.TPInstructionReferenceInstance.Objects; }
        }

        IEnumerable<NomenclatureReferenceObject> ITechnologicalProcessParametersProvider.ProducedDSE
        {
            // OfType drops any linked object that is not a NomenclatureReferenceObject instead of
            // throwing on it.
            get { return this.ProducedDSE.Objects.OfType<NomenclatureReferenceObject>(); }
        }

        /// <summary>
        /// Unused in this object
        /// </summary>
        public ITechnologicalProcessParametersProvider CommonTechnologicalProcess
        {
            get { return null; }
        }

        /// <summary>
        /// Unused in this object
        /// </summary>
        public IEnumerable<ITechnologicalElementParametersProvider> TechnologicalElements
        {
            get { return Enumerable.Empty<ITechnologicalElementParametersProvider>(); }
        }

        /// <summary>
        /// Unused in this object
        /// </summary>
        public IEnumerable<ITechnologicalParameterParametersProvider> Parameters
        {
            // Returns null, unlike TechnologicalElements, which returns an empty sequence. Callers
            // must check for null before enumerating.
            get { return null;}
        }

        /// <summary>
        /// Unused in this object
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public ITechnologicalParameterParametersProvider CreateParameter(ITechnologicalParameterParametersProvider parameter)
        {
            return null;
        }

        /// <summary>
        /// Creates an operation, as a copy of the prototype if one is given
        /// </summary>
        /// <param name="operation"></param>
        /// <returns></returns>
        ITechnologicalOperationParametersProvider ITechnologicalProcessParametersProvider.CreateOperation(ITechnologicalOperationParametersProvider operation)
        {
            // A null prototype is allowed, but a prototype of any type other than
            // TechnologicalOperation is rejected with an exception.
            if (operation != null && !(operation is TechnologicalOperation))
                throw new InvalidOperationException("Incorrect prototype type.");

            var prototype = operation as TechnologicalOperation;

            // The copy is created through the operations group cast to OneToManyTable. The as-cast
            // gives null if the group is of another type.
            if (prototype != null)
                return (ITechnologicalOperationParametersProvider)prototype.CreateCopy(OperationGroup as OneToManyTable);

            // Without a prototype, a fresh operation is created in the operations reference with
            // its default class.
            return OperationReferenceInstance.CreateReferenceObject();
        }

        /// <summary>
        /// Unused in this object
        /// </summary>
        /// <param name="technologicalElement"></param>
        /// <returns></returns>
        ITechnologicalElementParametersProvider ITechnologicalProcessParametersProvider.CreateTechnologicalElement(ITechnologicalElementParametersProvider technologicalElement)
        {
            return null;
        }

        void ITechnologicalProcessParametersProvider.LoadShedulingParameters()
        {
            // Builds a load tree rooted at the process's parameter group. Under operations it adds
            // the piece-time and setup-time unit links, the factory link and the operation
            // equipment. Below the equipment it adds the catalog link and then that object's
            // production unit, all of which time summation and scheduling read.
            LoadSettings loadSettings = new LoadSettings(Reference.ParameterGroup);
            LoadSettings operationLoadSettings = (LoadSettings)loadSettings.AddRelation(OneToManyGroups.TPOperations);
            operationLoadSettings.AddRelation(TechnologicalOperation.OneToOneGroups.TPOperPrepTimeLinksUnit);
            operationLoadSettings.AddRelation(TechnologicalOperation.OneToOneGroups.TPOperPieceTimeLinksUnit);
            operationLoadSettings.AddRelation(TechnologicalOperation.OneToManyGroups.TPOperLinksFactory);
            ((LoadSettings)((LoadSettings)operationLoadSettings.AddRelation(TechnologicalOperation.OneToManyGroups.TPOperationEquipment))
                 .AddRelation(TechnologicalOperationEquipment.EquipmentParameters.TPOperEquipmentLinksSTO))
                 .AddRelation(Model.Technology.References.TechnologicalEquipment.EquipmentObject.EquipmentFields.ProductionUnit);

            // Fills the links according to the settings tree. The false argument is passed to
            // Links.Fill as given.
            Links.Fill(loadSettings, false);
        }

        /// <summary>
        /// Both accessors discard the handler, so subscribers to SketchChanged are never stored and
        /// never called.
        /// </summary>
        event EventHandler ITechnologicalObjectSketchProvider.SketchChanged
        {
            add { }
            remove { }
        }

        #endregion
    }
}
