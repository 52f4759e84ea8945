/*
 * Defines a reference of variable-data records together with its object type, class type and class
 * tree. When the reference builds an object, it reads the class's inheritance flags and picks a
 * TP, operation or step variable-data object, falling back to the plain
 * VariableDataReferenceObject. The nested Factory creates both the reference and its class tree
 * from a master parameter group. The class tree turns every class into a VariableDataType, so
 * these flags can always be read.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.VariableData
{
    using System;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Structure;

    public class VariableDataReference : SpecialReference<VariableDataReferenceObject>
    {
        public VariableDataReference(ParameterGroup referenceGroup) : base(referenceGroup)
        {
        }
        /// <summary>
        /// Casts the base class tree to VariableDataTypes, the type that Factory.CreateClassTree
        /// supplies.
        /// </summary>
        public VariableDataTypes Classes =>
            (VariableDataTypes) base.Classes;

        protected override VariableDataReferenceObject CreateReferenceObjectForClass(global::SelroLia.DOCs.Model.Classes.ClassObject classObject)
        {
            // The checks run in the order TP, operation, step, so a class inheriting from more
            // than one of these keys gets the first match; a class inheriting none gets the base
            // object.
            VariableDataType type = classObject as VariableDataType;
            if (type.IsTPVariableData)
            {
                return new TPVariableDataObject(this);
            }
            if (type.IsOperationVariableData)
            {
                return new OperationVariableDataObject(this);
            }
            if (type.IsStepVariableData)
            {
                return new StepVariableDataObject(this);
            }
            return new VariableDataReferenceObject(this);
        }

        /// <summary>
        /// Ties the reference to its class-tree type; both members build from the same master
        /// group.
        /// </summary>
        public class Factory : SpecialReferenceFactory<VariableDataReference, VariableDataTypes>
        {
            public override VariableDataReference CreateReference(ParameterGroup masterGroup) =>
                new VariableDataReference(masterGroup);

            public override VariableDataTypes CreateClassTree(ParameterGroup masterGroup) =>
                new VariableDataTypes(masterGroup);
        }
    }

    public class VariableDataReferenceObject : SpecialReferenceObject<VariableDataReference>
    {
        internal VariableDataReferenceObject(VariableDataReference reference) : base(reference)
        {
        }

        public static class FieldKeys
        {
            public static readonly Guid Name = new Guid("d3d77db4-465c-402c-b26a-7b073d85df7b");
        }

        public static class RelationKeys
        {
            public static readonly Guid VariableTPDataToDse = new Guid("b8ec387a-b99f-46b9-b13d-52484f6a68e3");
        }
    }

    public class VariableDataType : global::SelroLia.DOCs.Model.Classes.ClassObject
    {
        internal VariableDataType(VariableDataTypes classTree) : base(classTree)
        {
        }
        
        /// <summary>
        /// Each flag asks the base class whether this class inherits from the class under the
        /// matching key in VariableDataTypes.Keys.
        /// </summary>
        public bool IsTPVariableData =>
            base.IsInherit(VariableDataTypes.Keys.TPVariableData);

        public bool IsOperationVariableData =>
            base.IsInherit(VariableDataTypes.Keys.OperationVariableData);

        public bool IsStepVariableData =>
            base.IsInherit(VariableDataTypes.Keys.StepVariableData);
    }

    public class VariableDataTypes : global::SelroLia.DOCs.Model.Classes.SpecialClassTree<VariableDataType>
    {
        internal VariableDataTypes(ParameterGroup referenceGroup) : base(referenceGroup)
        {
        }
        /// <summary>
        /// classGuid is not used: every class in this tree becomes a VariableDataType, and the
        /// kinds are told apart only through the Is... flags.
        /// </summary>
        protected override VariableDataType CreateClassObject(Guid classGuid) =>
            new VariableDataType(this);

        /// <summary>
        /// Each property looks up its class by key through the base Find.
        /// </summary>
        public VariableDataType TPVariableData =>
            base.Find(VariableDataTypes.Keys.TPVariableData);

        public VariableDataType OperationVariableData =>
            base.Find(VariableDataTypes.Keys.OperationVariableData);

        public VariableDataType StepVariableData =>
            base.Find(VariableDataTypes.Keys.StepVariableData);

        public static class Keys
        {
            public static readonly Guid TPVariableData = new Guid("1aa81003-c257-4864-8ac6-b7d723bdf088");
            public static readonly Guid OperationVariableData = new Guid("52d3d322-a14a-4bd0-ba47-4763ea9b31cd");
            public static readonly Guid StepVariableData = new Guid("45aa7e9c-95e0-46c3-b230-e4365079191a");
        }
    }
}
