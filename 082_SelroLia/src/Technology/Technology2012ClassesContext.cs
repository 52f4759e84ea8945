/*
 * Wraps technology model classes in typed objects, where each ClassObject subclass pairs with one
 * SpecialClassTree subclass. A tree is built over a ParameterGroup and overrides CreateClassObject
 * to bind a new wrapper of its own type to itself. Each wrapper hides the base Classes with a
 * property that casts back to that exact tree type. Lookups call the inherited Find with guids
 * from TechnologyClasses or Technology2012Classes, and the Is... flags pass those same guids to
 * the inherited IsInherit. Wrapper and tree constructors are internal, so code outside this
 * assembly gets wrappers only through the trees.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Technology
{
    /// <summary>
    /// Wrapper for classes held by TechnologyProcessTypeTree. That tree also hands out operation,
    /// step, route and element classes, all typed as this class, so the flags below reach across
    /// those levels.
    /// </summary>
    public class TechnologicalProcessType : ClassObject
    {
        /// <summary>
        /// Internal, so only code in this assembly, such as
        /// TechnologyProcessTypeTree.CreateClassObject, can create one. The owner must be this
        /// specific tree type, which is what the cast in Classes depends on.
        /// </summary>
        internal TechnologicalProcessType(TechnologyProcessTypeTree owner) : base(owner) { }

        /// <summary>
        /// Gives callers the concrete tree and its named lookups without a cast of their own. If
        /// base.Classes ever returned a tree of another type, the explicit cast would throw
        /// InvalidCastException instead of returning null.
        /// </summary>
        new public TechnologyProcessTypeTree Classes
        {
            get { return (TechnologyProcessTypeTree)base.Classes; }
        }

        /// <summary>
        /// These five flags test guids from TechnologyClasses. From IsTechnologyElement onward the
        /// flags use Technology2012Classes, and both sets go unchanged to the inherited IsInherit.
        /// </summary>
        public bool IsTP { get { return IsInherit(TechnologyClasses.TechnologyProcessType); } }
        public bool IsSingularTechnologyProcess { get { return IsInherit(TechnologyClasses.SingularTechnologyProcess); } }
        public bool IsTypicalTechnologyProcess { get { return IsInherit(TechnologyClasses.TypicalTechnologyProcess); } }
        public bool IsGroupTechnologyProcess { get { return IsInherit(TechnologyClasses.GroupTechnologyProcess); } }
        public bool IsFolder { get { return IsInherit(TechnologyClasses.FolderType); } }

        public bool IsTechnologyElement { get { return IsInherit(Technology2012Classes.TechnologyElementType); } }
        public bool IsStructuredTechProcess { get { return IsInherit(Technology2012Classes.StructuredTechnologicalProcessType); } }
        public bool IsGroupTechnologicalProcess { get { return IsInherit(Technology2012Classes.GroupTechnologicalProcessType); } }
        public bool IsCommonTechnologicalProcess { get { return IsInherit(Technology2012Classes.CommonTechnologicalProcessType); } }
        /// <summary>
        /// Despite its name, this flag is keyed to TechnologyOperationGroupType, and the tree has
        /// no lookup property for that guid.
        /// </summary>
        public bool IsStructuredTechnologyOperationGroup { get { return IsInherit(Technology2012Classes.TechnologyOperationGroupType); } }

        public bool IsAssemblyTechnologicalOperation { get { return IsInherit(Technology2012Classes.AssemblyTechnologicalOperationType); } }
        public bool IsGroupTechnologicalOperation { get { return IsInherit(Technology2012Classes.GroupOperationType); } }
        public bool IsStructuredTechnologyOperation { get { return IsInherit(Technology2012Classes.TechnologyOperationType); } }

        public bool IsStructuredTechnologyStep { get { return IsInherit(Technology2012Classes.TechnologyStepType); } }
        public bool IsGroupTechnologicalStep { get { return IsInherit(Technology2012Classes.GroupStepType); } }
        public bool IsTypicalProcess { get { return IsInherit(Technology2012Classes.TypicalProcess); } }
        /// <summary>
        /// This flag uses Technology2012Classes.TypicalOperation.
        /// TechnologicalOperationType.IsTypicalOperation uses
        /// TechnologyClasses.TypicalOperationType instead, so the two flags with the same name
        /// check different guids.
        /// </summary>
        public bool IsTypicalOperation { get { return IsInherit(Technology2012Classes.TypicalOperation); } }
        public bool IsTypicalAssemblyOperation { get { return IsInherit(Technology2012Classes.TypicalAssemblyOperation); } }
        /// <summary>
        /// Likewise, TechnologicalStepType.IsTypicalStep checks TechnologyClasses.TypicalStepType
        /// rather than this Technology2012Classes key.
        /// </summary>
        public bool IsTypicalStep { get { return IsInherit(Technology2012Classes.TypicalStep); } }
        /// <summary>
        /// Checks the TechnologicalRoute guid. IsTechRoute at the end checks the separate
        /// TechRouteType guid, so a class can pass one and fail the other.
        /// </summary>
        public bool IsTechnologicalRoute { get { return IsInherit(Technology2012Classes.TechnologicalRoute); } }
        public bool IsPieceSelection { get { return IsInherit(Technology2012Classes.PieceSelection); } }

        public bool IsTechnologicalElement { get { return IsInherit(Technology2012Classes.TechnologicalElementType); } }
        public bool IsStructureTechnologicalElement { get { return IsInherit(Technology2012Classes.ConstructiveTechnologicalElementType); } }
        public bool IsGroupDSE { get { return IsInherit(Technology2012Classes.GroupDSEType); } }

        /// <summary>
        /// The three typical-group guids have no named lookup in TechnologyProcessTypeTree. In this
        /// file only these flags use them.
        /// </summary>
        public bool IsTypicalGroupTechnologicalProcess { get { return IsInherit(Technology2012Classes.TypicalGroupTechProcess); } }
        public bool IsTypicalGroupOperation { get { return IsInherit(Technology2012Classes.TypicalGroupOperation); } }
        public bool IsTypicalGroupTechnologicalStep { get { return IsInherit(Technology2012Classes.TypicalGroupTechnologicalStep); } }

        public bool IsTechRoute { get { return IsInherit(Technology2012Classes.TechRouteType); } }
    }

    /// <summary>
    /// Wrapper for classes of TechnologyOperationTypeTree. All of its flags use TechnologyClasses
    /// guids, none from Technology2012Classes.
    /// </summary>
    public class TechnologicalOperationType : ClassObject
    {
        internal TechnologicalOperationType(TechnologyOperationTypeTree owner) : base(owner) { }

        /// <summary>
        /// Same typed-tree pattern as TechnologicalProcessType.Classes. The cast holds for the one
        /// owner type that the internal constructor accepts.
        /// </summary>
        new public TechnologyOperationTypeTree Classes
        {
            get { return (TechnologyOperationTypeTree)base.Classes; }
        }

        public bool IsOperationBase { get { return IsInherit(TechnologyClasses.OperationBaseType); } }
        public bool IsOperationGalvanic { get { return IsInherit(TechnologyClasses.OperationGalvanicType); } }
        public bool IsOperationTermo { get { return IsInherit(TechnologyClasses.OperationTermoType); } }
        public bool IsOperationControl { get { return IsInherit(TechnologyClasses.OperationControlType); } }
        public bool IsTypicalOperation { get { return IsInherit(TechnologyClasses.TypicalOperationType); } }
    }

    /// <summary>
    /// Step wrapper with a single flag, checked against TechnologyClasses.TypicalStepType.
    /// </summary>
    public class TechnologicalStepType : ClassObject
    {
        internal TechnologicalStepType(TechnologyStepTypeTree owner) : base(owner) { }

        new public TechnologyStepTypeTree Classes
        {
            get { return (TechnologyStepTypeTree)base.Classes; }
        }

        public bool IsTypicalStep { get { return IsInherit(TechnologyClasses.TypicalStepType); } }
    }

    /// <summary>
    /// From here on each wrapper has no flags of its own. It only ties a ClassObject to its tree
    /// type and exposes that tree through Classes, so any membership test goes through members
    /// inherited from ClassObject.
    /// </summary>
    public class TechnologicalProcessMaterialType : ClassObject
    {
        internal TechnologicalProcessMaterialType(TechnologyProcessMaterialTypeTree owner) : base(owner) { }

        new public TechnologyProcessMaterialTypeTree Classes
        {
            get { return (TechnologyProcessMaterialTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Operation-level counterpart of TechnologicalProcessMaterialType, owned only by
    /// TechnologyOperationMaterialTypeTree.
    /// </summary>
    public class TechnologicalOperationMaterialType : ClassObject
    {
        internal TechnologicalOperationMaterialType(TechnologyOperationMaterialTypeTree owner) : base(owner) { }

        new public TechnologyOperationMaterialTypeTree Classes
        {
            get { return (TechnologyOperationMaterialTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Step-level material wrapper. Its Classes cast expects TechnologyStepMaterialTypeTree.
    /// </summary>
    public class TechnologicalStepMaterialType : ClassObject
    {
        internal TechnologicalStepMaterialType(TechnologyStepMaterialTypeTree owner) : base(owner) { }

        new public TechnologyStepMaterialTypeTree Classes
        {
            get { return (TechnologyStepMaterialTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Its tree also exposes the structured operation and step equipment classes. Those therefore
    /// come back as this process-level type, not as TechnologicalOperationEquipmentType or
    /// TechnologicalStepEquipmentType.
    /// </summary>
    public class TechnologicalProcessEquipmentType : ClassObject
    {
        internal TechnologicalProcessEquipmentType(TechnologyProcessEquipmentTypeTree owner) : base(owner) { }

        new public TechnologyProcessEquipmentTypeTree Classes
        {
            get { return (TechnologyProcessEquipmentTypeTree)base.Classes; }
        }
    }

    public class TechnologicalOperationEquipmentType : ClassObject
    {
        internal TechnologicalOperationEquipmentType(TechnologyOperationEquipmentTypeTree owner) : base(owner) { }

        new public TechnologyOperationEquipmentTypeTree Classes
        {
            get { return (TechnologyOperationEquipmentTypeTree)base.Classes; }
        }
    }

    public class TechnologicalStepEquipmentType : ClassObject
    {
        internal TechnologicalStepEquipmentType(TechnologyStepEquipmentTypeTree owner) : base(owner) { }

        new public TechnologyStepEquipmentTypeTree Classes
        {
            get { return (TechnologyStepEquipmentTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Instruction wrappers come in process, operation and step variants, each bound to its own
    /// tree type.
    /// </summary>
    public class TechnologicalProcessInstructionType : ClassObject
    {
        internal TechnologicalProcessInstructionType(TechnologyProcessInstructionTypeTree owner) : base(owner) { }

        new public TechnologyProcessInstructionTypeTree Classes
        {
            get { return (TechnologyProcessInstructionTypeTree)base.Classes; }
        }
    }

    public class TechnologicalOperationInstructionType : ClassObject
    {
        internal TechnologicalOperationInstructionType(TechnologyOperationInstructionTypeTree owner) : base(owner) { }

        new public TechnologyOperationInstructionTypeTree Classes
        {
            get { return (TechnologyOperationInstructionTypeTree)base.Classes; }
        }
    }

    public class TechnologicalStepInstructionType : ClassObject
    {
        internal TechnologicalStepInstructionType(TechnologyStepInstructionTypeTree owner) : base(owner) { }

        new public TechnologyStepInstructionTypeTree Classes
        {
            get { return (TechnologyStepInstructionTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// The condition, cover and surface wrappers follow the same one-wrapper-per-tree pattern with
    /// no extra members.
    /// </summary>
    public class TechnologicalProcessConditionType : ClassObject
    {
        internal TechnologicalProcessConditionType(TechnologyProcessConditionTypeTree owner) : base(owner) { }

        new public TechnologyProcessConditionTypeTree Classes
        {
            get { return (TechnologyProcessConditionTypeTree)base.Classes; }
        }
    }

    public class TechnologicalProcessCoverType : ClassObject
    {
        internal TechnologicalProcessCoverType(TechnologyProcessCoverTypeTree owner) : base(owner) { }

        new public TechnologyProcessCoverTypeTree Classes
        {
            get { return (TechnologyProcessCoverTypeTree)base.Classes; }
        }
    }

    public class TechnologicalProcessSurfaceType : ClassObject
    {
        internal TechnologicalProcessSurfaceType(TechnologyProcessSurfaceTypeTree owner) : base(owner) { }

        new public TechnologyProcessSurfaceTypeTree Classes
        {
            get { return (TechnologyProcessSurfaceTypeTree)base.Classes; }
        }
    }

    public class TechnologicalStepSurfaceType : ClassObject
    {
        internal TechnologicalStepSurfaceType(TechnologyStepSurfaceTypeTree owner) : base(owner) { }

        new public TechnologyStepSurfaceTypeTree Classes
        {
            get { return (TechnologyStepSurfaceTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Worker wrapper, which exists only at the operation level.
    /// </summary>
    public class TechnologicalOperationWorkerType : ClassObject
    {
        internal TechnologicalOperationWorkerType(TechnologyOperationWorkerTypeTree owner) : base(owner) { }

        new public TechnologyOperationWorkerTypeTree Classes
        {
            get { return (TechnologyOperationWorkerTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Processing-mode wrapper, which exists only at the step level.
    /// </summary>
    public class TechnologicalStepProcessingModeType : ClassObject
    {
        internal TechnologicalStepProcessingModeType(TechnologyStepProcessingModeTypeTree owner) : base(owner) { }

        new public TechnologyStepProcessingModeTypeTree Classes
        {
            get { return (TechnologyStepProcessingModeTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// The additional-parameter, macros and DSE wrappers pair with trees whose names start with
    /// Technological rather than Technology, so search for both spellings when tracing a tree.
    /// </summary>
    public class TechnologicalProcessAdditionalParameterType : ClassObject
    {
        internal TechnologicalProcessAdditionalParameterType(TechnologicalProcessAdditionalParameterTypeTree owner) : base(owner) { }

        new public TechnologicalProcessAdditionalParameterTypeTree Classes
        {
            get { return (TechnologicalProcessAdditionalParameterTypeTree)base.Classes; }
        }
    }

    public class TechnologicalOperationAdditionalParameterType : ClassObject
    {
        internal TechnologicalOperationAdditionalParameterType(TechnologicalOperationAdditionalParameterTypeTree owner) : base(owner) { }

        new public TechnologicalOperationAdditionalParameterTypeTree Classes
        {
            get { return (TechnologicalOperationAdditionalParameterTypeTree)base.Classes; }
        }
    }

    public class TechnologicalStepAdditionalParameterType : ClassObject
    {
        internal TechnologicalStepAdditionalParameterType(TechnologicalStepAdditionalParameterTypeTree owner) : base(owner) { }

        new public TechnologicalStepAdditionalParameterTypeTree Classes
        {
            get { return (TechnologicalStepAdditionalParameterTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// The surface-parameter and step-parameter wrappers go back to the Technology... tree naming.
    /// </summary>
    public class TechnologyProcessSurfaceParametersType : ClassObject
    {
        internal TechnologyProcessSurfaceParametersType(TechnologyProcessSurfaceParametersTypeTree owner) : base(owner) { }

        new public TechnologyProcessSurfaceParametersTypeTree Classes
        {
            get { return (TechnologyProcessSurfaceParametersTypeTree)base.Classes; }
        }
    }

    public class TechnologyStepSurfaceParametersType : ClassObject
    {
        internal TechnologyStepSurfaceParametersType(TechnologyStepSurfaceParametersTypeTree owner) : base(owner) { }

        new public TechnologyStepSurfaceParametersTypeTree Classes
        {
            get { return (TechnologyStepSurfaceParametersTypeTree)base.Classes; }
        }
    }

    public class TechnologyStepParametersType : ClassObject
    {
        internal TechnologyStepParametersType(TechnologyStepParametersTypeTree owner) : base(owner) { }

        new public TechnologyStepParametersTypeTree Classes
        {
            get { return (TechnologyStepParametersTypeTree)base.Classes; }
        }
    }

    public class TechnologicalProcessMacrosType : ClassObject
    {
        internal TechnologicalProcessMacrosType(TechnologicalProcessMacrosTypeTree owner) : base(owner) { }

        new public TechnologicalProcessMacrosTypeTree Classes
        {
            get { return (TechnologicalProcessMacrosTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// The DSE wrappers exist only at the operation and step levels. At the process level, GroupDSE
    /// is reached through TechnologyProcessTypeTree instead.
    /// </summary>
    public class TechnologicalOperationDSEType : ClassObject
    {
        internal TechnologicalOperationDSEType(TechnologicalOperationDSETypeTree owner) : base(owner) { }

        new public TechnologicalOperationDSETypeTree Classes
        {
            get { return (TechnologicalOperationDSETypeTree)base.Classes; }
        }
    }

    public class TechnologicalStepDSEType : ClassObject
    {
        internal TechnologicalStepDSEType(TechnologicalStepDSETypeTree owner) : base(owner) { }

        new public TechnologicalStepDSETypeTree Classes
        {
            get { return (TechnologicalStepDSETypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Owned by TechnologicalProcessVariableDataTypes, so Classes casts to that collection type
    /// rather than to a ...TypeTree.
    /// </summary>
    public class TechnologicalProcessVariableDataType : ClassObject
    {
        internal TechnologicalProcessVariableDataType(TechnologicalProcessVariableDataTypes owner) : base(owner) { }

        new public TechnologicalProcessVariableDataTypes Classes
        {
            get { return (TechnologicalProcessVariableDataTypes)base.Classes; }
        }
    }

    public class TechnologicalOperationVariableDataType : ClassObject
    {
        internal TechnologicalOperationVariableDataType(TechnologicalOperationVariableDataTypes owner) : base(owner) { }

        new public TechnologicalOperationVariableDataTypes Classes
        {
            get { return (TechnologicalOperationVariableDataTypes)base.Classes; }
        }
    }

    public class TechnologicalStepVariableDataType : ClassObject
    {
        internal TechnologicalStepVariableDataType(TechnologicalStepVariableDataTypes owner) : base(owner) { }

        new public TechnologicalStepVariableDataTypes Classes
        {
            get { return (TechnologicalStepVariableDataTypes)base.Classes; }
        }
    }

    /// <summary>
    /// Paired with AvailableParametersTypeTree, which has a plural Parameters in its name, unlike
    /// this wrapper.
    /// </summary>
    public class AvailableParameterType : ClassObject
    {
        internal AvailableParameterType(AvailableParametersTypeTree owner) : base(owner) { }

        new public AvailableParametersTypeTree Classes
        {
            get { return (AvailableParametersTypeTree)base.Classes; }
        }
    }

    /// <summary>
    /// Tree for technology process classes, built over a ParameterGroup. Besides process classes,
    /// its properties look up operation, step, route and element classes by Technology2012Classes
    /// guids, and each result is typed as TechnologicalProcessType.
    /// </summary>
    public class TechnologyProcessTypeTree : SpecialClassTree<TechnologicalProcessType>
    {
        internal TechnologyProcessTypeTree(ParameterGroup group) : base(group) { }

        /// <summary>
        /// Creates a TechnologicalProcessType bound to this tree for whatever classGuid is
        /// requested. Every class object this tree creates therefore shares one wrapper type, and
        /// the Is... flags are what tell them apart.
        /// </summary>
        protected override TechnologicalProcessType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessType(this);
        }

        /// <summary>
        /// Same lookup as the TechnologyProcess property below. Both call Find with
        /// TechnologyClasses.TechnologyProcessType.
        /// </summary>
        public TechnologicalProcessType GetTechnologicalProcessClass()
        {
            return Find(TechnologyClasses.TechnologyProcessType);
        }

        /// <summary>
        /// Same lookup as the Folder property. Both use TechnologyClasses.FolderType.
        /// </summary>
        public TechnologicalProcessType GetFolderClass()
        {
            return Find(TechnologyClasses.FolderType);
        }

        #region classes

        /// <summary>
        /// Nothing in this region is cached, so each property read calls Find again.
        /// </summary>
        public TechnologicalProcessType Folder { get { return Find(TechnologyClasses.FolderType); } }

        public TechnologicalProcessType TechnologyProcess { get { return Find(TechnologyClasses.TechnologyProcessType); } }
        public TechnologicalProcessType SingularTechnologyProcess { get { return Find(TechnologyClasses.SingularTechnologyProcess); } }
        public TechnologicalProcessType TypicalTechnologyProcess { get { return Find(TechnologyClasses.TypicalTechnologyProcess); } }
        public TechnologicalProcessType GroupTechnologyProcess { get { return Find(TechnologyClasses.GroupTechnologyProcess); } }

        /// <summary>
        /// From here the lookups use Technology2012Classes guids, and each matches one of the flags
        /// on TechnologicalProcessType.
        /// </summary>
        public TechnologicalProcessType TechnologyElement { get { return Find(Technology2012Classes.TechnologyElementType); } }
        public TechnologicalProcessType StructuredTechnologicalProcess { get { return Find(Technology2012Classes.StructuredTechnologicalProcessType); } }
        /// <summary>
        /// Operation, assembly operation and step classes are found in this process tree too. They
        /// come back typed as TechnologicalProcessType, not as TechnologicalOperationType or
        /// TechnologicalStepType.
        /// </summary>
        public TechnologicalProcessType StructuredTechnologicalOperation { get { return Find(Technology2012Classes.TechnologyOperationType); } }
        public TechnologicalProcessType AssemblyOperation { get { return Find(Technology2012Classes.AssemblyTechnologicalOperationType); } }
        public TechnologicalProcessType StructuredTechnologicalStep { get { return Find(Technology2012Classes.TechnologyStepType); } }
        /// <summary>
        /// Uses the TechnologicalRoute guid. No property here looks up TechRouteType, which only
        /// IsTechRoute checks.
        /// </summary>
        public TechnologicalProcessType TechnologicalRoute { get { return Find(Technology2012Classes.TechnologicalRoute); } }
        public TechnologicalProcessType PieceSelection { get { return Find(Technology2012Classes.PieceSelection); } }

        /// <summary>
        /// TechnologicalElement and TechnologyElement above resolve different guids, so they can
        /// return different classes.
        /// </summary>
        public TechnologicalProcessType TechnologicalElement { get { return Find(Technology2012Classes.TechnologicalElementType); } }
        public TechnologicalProcessType ConstructiveTechnologicalElement { get { return Find(Technology2012Classes.ConstructiveTechnologicalElementType); } }
        public TechnologicalProcessType GroupDSE { get { return Find(Technology2012Classes.GroupDSEType); } }

        #endregion //classes
    }

    /// <summary>
    /// Tree for operation classes keyed by TechnologyClasses guids. Each Get... method returns the
    /// same Find result as the property for the same guid below.
    /// </summary>
    public class TechnologyOperationTypeTree : SpecialClassTree<TechnologicalOperationType>
    {
        internal TechnologyOperationTypeTree(ParameterGroup group) : base(group) { }

        /// <summary>
        /// As in TechnologyProcessTypeTree, every class created here gets the same wrapper type,
        /// bound to this tree.
        /// </summary>
        protected override TechnologicalOperationType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationType(this);
        }

        public TechnologicalOperationType GetOperationBaseType()
        {
            return Find(TechnologyClasses.OperationBaseType);
        }

        public TechnologicalOperationType GetOperationGalvanicType()
        {
            return Find(TechnologyClasses.OperationGalvanicType);
        }

        public TechnologicalOperationType GetOperationTermoType()
        {
            return Find(TechnologyClasses.OperationTermoType);
        }

        #region classes

        /// <summary>
        /// Property forms of GetOperationBaseType, GetOperationGalvanicType and
        /// GetOperationTermoType, each calling Find with the same guid.
        /// </summary>
        public TechnologicalOperationType Operation { get { return Find(TechnologyClasses.OperationBaseType); } }
        public TechnologicalOperationType GalvanicOperation { get { return Find(TechnologyClasses.OperationGalvanicType); } }
        public TechnologicalOperationType ThermalOperation { get { return Find(TechnologyClasses.OperationTermoType); } }

        #endregion //classes
    }

    /// <summary>
    /// Step tree with one named lookup. IsTypicalStep on its wrapper is the only other use of a
    /// step guid at this level.
    /// </summary>
    public class TechnologyStepTypeTree : SpecialClassTree<TechnologicalStepType>
    {
        internal TechnologyStepTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalStepType CreateClassObject(Guid classGuid)
        {
            // Each class object made here is a TechnologicalStepType whose Classes property casts
            // back to this tree.
            return new TechnologicalStepType(this);
        }

        public TechnologicalStepType GetTechnologicalStepClass()
        {
            return Find(TechnologyClasses.TechnologyStepType);
        }
    }

    /// <summary>
    /// Material tree with lookups under two guid sets. GetTechnologicalProcessMaterialClass uses
    /// TechnologyClasses, while GetProcessMaterialClass uses
    /// Technology2012Classes.ProcessMaterialType, so the two can return different classes.
    /// </summary>
    public class TechnologyProcessMaterialTypeTree : SpecialClassTree<TechnologicalProcessMaterialType>
    {
        internal TechnologyProcessMaterialTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalProcessMaterialType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessMaterialType(this);
        }

        public TechnologicalProcessMaterialType GetTechnologicalProcessMaterialClass()
        {
            return Find(TechnologyClasses.TechnologyProcessMaterialType);
        }

        public TechnologicalProcessMaterialType GetProcessMaterialClass()
        {
            return Find(Technology2012Classes.ProcessMaterialType);
        }
    }

    public class TechnologyOperationMaterialTypeTree : SpecialClassTree<TechnologicalOperationMaterialType>
    {
        internal TechnologyOperationMaterialTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalOperationMaterialType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationMaterialType(this);
        }

        public TechnologicalOperationMaterialType GetTechnologicalOperationMaterialClass()
        {
            return Find(TechnologyClasses.TechnologyOperationMaterialType);
        }
    }

    public class TechnologyStepMaterialTypeTree : SpecialClassTree<TechnologicalStepMaterialType>
    {
        internal TechnologyStepMaterialTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalStepMaterialType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepMaterialType(this);
        }

        public TechnologicalStepMaterialType GetTechnologicalStepMaterialClass()
        {
            return Find(TechnologyClasses.TechnologyStepMaterialType);
        }
    }

    /// <summary>
    /// Process equipment tree. Besides its TechnologyClasses lookup, it exposes three structured
    /// equipment classes from Technology2012Classes.
    /// </summary>
    public class TechnologyProcessEquipmentTypeTree : SpecialClassTree<TechnologicalProcessEquipmentType>
    {
        internal TechnologyProcessEquipmentTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalProcessEquipmentType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessEquipmentType(this);
        }

        public TechnologicalProcessEquipmentType GetTechnologicalProcessEquipmentClass()
        {
            return Find(TechnologyClasses.TechnologyProcessEquipmentType);
        }

        /// <summary>
        /// These three read the process, operation and step structured equipment guids. All come
        /// back as TechnologicalProcessEquipmentType because this tree creates only that wrapper.
        /// </summary>
        public TechnologicalProcessEquipmentType StructuredTechnologicalProcessEquipmentClass { get { return Find(Technology2012Classes.StructuredTechnologyProcessEquipmentType); } }
        public TechnologicalProcessEquipmentType StructuredTechnologicalOperationEquipmentClass { get { return Find(Technology2012Classes.StructuredTechnologyOperationEquipmentType); } }
        public TechnologicalProcessEquipmentType StructuredTechnologicalStepEquipmentClass { get { return Find(Technology2012Classes.StructuredTechnologyStepEquipmentType); } }
    }

    /// <summary>
    /// Operation equipment tree with a single lookup through
    /// TechnologyClasses.TechnologyOperationEquipmentType.
    /// </summary>
    public class TechnologyOperationEquipmentTypeTree : SpecialClassTree<TechnologicalOperationEquipmentType>
    {
        internal TechnologyOperationEquipmentTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalOperationEquipmentType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalOperationEquipmentType(this);
        }

        public TechnologicalOperationEquipmentType GetTechnologicalOperationEquipmentClass()
        {
            return Find(TechnologyClasses.TechnologyOperationEquipmentType);
        }
    }

    /// <summary>
    /// Step equipment tree with a single lookup through
    /// TechnologyClasses.TechnologyStepEquipmentType.
    /// </summary>
    public class TechnologyStepEquipmentTypeTree : SpecialClassTree<TechnologicalStepEquipmentType>
    {
        internal TechnologyStepEquipmentTypeTree(ParameterGroup group) : base(group) { }

        protected override TechnologicalStepEquipmentType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalStepEquipmentType(this);
        }

        public TechnologicalStepEquipmentType GetTechnologicalStepEquipmentClass()
        {
            return Find(TechnologyClasses.TechnologyStepEquipmentType);
        }
    }

    /// <summary>
    /// Instruction tree for the process level. Its only named lookup uses
    /// TechnologyClasses.TechnologyProcessInstructionType.
    /// </summary>
    public class TechnologyProcessInstructionTypeTree : SpecialClassTree<TechnologicalProcessInstructionType>
    {
        internal TechnologyProcessInstructionTypeTree(ParameterGroup group) : base(group) { }

        /// <summary>
        /// Binds a new TechnologicalProcessInstructionType to this tree whatever the requested
        /// guid, matching the pattern of the other trees.
        /// </summary>
        protected override TechnologicalProcessInstructionType CreateClassObject(Guid classGuid)
        {
            return new TechnologicalProcessInstructionType(this);
        }

        public TechnologicalProcessInstructionType GetTechnologicalProcessInstructionClass()
        {
            return Find(TechnologyClasses.TechnologyProcessInstructionType);
        }
    }
}
