/*
 * Models a reference of typical assembly components. Each record holds a name, an integer KI, a
 * version and three optional one-to-one links: to a nomenclature object (DSE), a unit (EV) and
 * another reference object (OPP). Each linked value is read and written through its link property,
 * which is null when the object's class has no group for that relation key; the getter then
 * returns null and the setter does nothing. The reference creates objects only for
 * TypicalAssemblyOperationSetType classes. Its Factory builds both the reference and its class
 * tree from a master parameter group.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.VariableData
{
    using System;
    using System.Runtime.CompilerServices;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Links;
    using SelroLia.DOCs.Model.References.Nomenclature;
    using SelroLia.DOCs.Model.References.Units;
    using SelroLia.DOCs.Model.Structure;

    /// <summary>
    /// Типовая операция, которая ссылается на типовое сборочное соединение
    /// </summary>
    public class TypicalAssemblyComponent : SpecialReferenceObject<TypicalAssemblyOperationSetReference>
    {
        /// <summary>
        /// Тип типовой операции
        /// </summary>
        public TypicalAssemblyOperationSetType Class =>
            (TypicalAssemblyOperationSetType) base.Class;

        /// <summary>
        /// Наименование
        /// </summary>
        public StringParameter Name =>
            (StringParameter) base[FieldKeys.Name];

        /// <summary>
        /// код изделия
        /// </summary>
        public Int32Parameter KI =>
            (Int32Parameter) base[FieldKeys.KI];

        /// <summary>
        /// Версия
        /// </summary>
        public StringParameter Version =>
            (StringParameter) base[FieldKeys.Version];

        /// <summary>
        /// документ, на основании которого операция создавалась (DSE)
        /// </summary>
        public NomenclatureReferenceObject DSE
        {
            get
            {
                OneToOneLink dSELink = this.DSELink;
                // Null when the DSE link group is missing or the linked object is not a
                // NomenclatureReferenceObject.
                return ((dSELink != null) ? (dSELink.LinkedObject as NomenclatureReferenceObject) : null);
            }
            set
            {
                OneToOneLink link = this.DSELink;
                // Writes are dropped without error when the link group is missing, so the setter
                // gives no sign whether the value was stored.
                if (link != null)
                {
                    link.SetLinkedObject(value);
                }
            }
        }

        /// <summary>
        /// доп. объект для связи с документом, на основании которого операция создавалась (DSE)
        /// </summary>
        public OneToOneLink DSELink =>
            (base.Links.ToOne.LinkGroups.Find(RelationKeys.DSE) == null ? null : base.Links.ToOne[RelationKeys.DSE]);

        /// <summary>
        /// ед. изм. операции (EV)
        /// </summary>
        public Unit EV
        {
            get
            {
                OneToOneLink eVLink = this.EVLink;
                // Same pattern as DSE, with the linked object filtered to Unit.
                return ((eVLink != null) ? (eVLink.LinkedObject as Unit) : null);
            }
            set
            {
                OneToOneLink link = this.EVLink;
                if (link != null)
                {
                    link.SetLinkedObject(value);
                }
            }
        }

        /// <summary>
        /// обр. объект, в котором указана ед. измерения операции (EV)
        /// </summary>
        public OneToOneLink EVLink =>
            (base.Links.ToOne.LinkGroups.Find(RelationKeys.EV) == null ? null : base.Links.ToOne[RelationKeys.EV]);

        /// <summary>
        /// обр. объект, в котором указаны участвующие в операции объекты (OPP)
        /// </summary>
        public ReferenceObject OPP
        {
            get
            {
                OneToOneLink oPPLink = this.OPPLink;
                // No type filter here: any linked object is returned as it is.
                return ((oPPLink != null) ? oPPLink.LinkedObject : null);
            }
            set
            {
                // As with DSE and EV, the write is ignored when the OPP link group is missing.
                OneToOneLink link = this.OPPLink;
                if (link != null)
                {
                    link.SetLinkedObject(value);
                }
            }
        }

        /// <summary>
        /// доп. объект для связи с объектом, в котором указаны участвующие в операции объекты (OPP)
        /// </summary>
        public OneToOneLink OPPLink =>
            (base.Links.ToOne.LinkGroups.Find(RelationKeys.OPP) == null ? null : base.Links.ToOne[RelationKeys.OPP]);

        internal TypicalAssemblyComponent(TypicalAssemblyOperationSetReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Guid keys passed to the base indexer by Name, KI and Version; the casts there expect a
        /// string, an Int32 and a string parameter.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("0fc68690-461c-4dfb-9800-7ae7c5b5b836");
            public static readonly Guid KI = new Guid("ef7feb63-474c-4a50-9857-8c7d8c9dd3cd");
            public static readonly Guid Version = new Guid("f0335699-a68b-44a2-a4ed-14e3230384e9");
        }

        /// <summary>
        /// Relation keys for the three one-to-one link groups; each is checked with LinkGroups.Find
        /// before the indexer is used.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid DSE = new Guid("30b7a0fc-6bde-4855-a9c3-5e138b8e306b");
            public static readonly Guid EV = new Guid("b513ec39-9937-4e18-95bf-3af3ca5ef564");
            public static readonly Guid OPP = new Guid("090e1494-e413-40f2-8833-5155fa6724ff");
        }
    }

    public class TypicalAssemblyOperationSetReference : SpecialReference<TypicalAssemblyComponent>
    {
        public TypicalAssemblyOperationSetReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }
        /// <summary>
        /// Casts the base class tree to the type that the Factory supplies.
        /// </summary>
        public TypicalAssemblyOperationSetTypes Classes =>
            (TypicalAssemblyOperationSetTypes) base.Classes;
        protected override TypicalAssemblyComponent CreateReferenceObjectForClass(global::SelroLia.DOCs.Model.Classes.ClassObject classObject)
        {
            TypicalAssemblyOperationSetType type = classObject as TypicalAssemblyOperationSetType;
            // A class of any other type yields null rather than an object, unlike
            // VariableDataReference, which falls back to a base object.
            if (type == null)
            {
                return null;
            }
            return new TypicalAssemblyComponent(this);
        }

        public class Factory : SpecialReferenceFactory<TypicalAssemblyOperationSetReference, TypicalAssemblyOperationSetTypes>
        {
            /// <summary>
            /// Internal constructor: only code in this assembly can create the factory.
            /// </summary>
            internal Factory()
            {
            }

            public override TypicalAssemblyOperationSetReference CreateReference(ParameterGroup masterGroup) =>
                new TypicalAssemblyOperationSetReference(masterGroup);

            public override TypicalAssemblyOperationSetTypes CreateClassTree(ParameterGroup masterGroup) =>
                new TypicalAssemblyOperationSetTypes(masterGroup);
        }
    }

    public class TypicalAssemblyOperationSetType : global::SelroLia.DOCs.Model.Classes.ClassObject
    {
        internal TypicalAssemblyOperationSetType(TypicalAssemblyOperationSetTypes owner) : base(owner)
        {
        }

        public TypicalAssemblyOperationSetTypes Classes =>
            (TypicalAssemblyOperationSetTypes) base.Classes;

        /// <summary>
        /// True when this class inherits from the class under the TypicalAssemblyComponent key.
        /// </summary>
        public bool IsTypicalAssemblyComponent =>
            base.IsInherit(TypicalAssemblyOperationSetTypes.Keys.TypicalAssemblyComponent);
    }

    public class TypicalAssemblyOperationSetTypes : global::SelroLia.DOCs.Model.Classes.SpecialClassTree<TypicalAssemblyOperationSetType>
    {
        internal TypicalAssemblyOperationSetTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// classGuid is ignored, so every class this tree creates is a
        /// TypicalAssemblyOperationSetType.
        /// </summary>
        protected override TypicalAssemblyOperationSetType CreateClassObject(Guid classGuid) =>
            new TypicalAssemblyOperationSetType(this);

        /// <summary>
        /// Looks up the class by its key through the base Find.
        /// </summary>
        public TypicalAssemblyOperationSetType TypicalAssemblyComponent =>
            base.Find(TypicalAssemblyOperationSetTypes.Keys.TypicalAssemblyComponent);

        public class Keys
        {
            public static readonly Guid TypicalAssemblyComponent = new Guid("3a0e58bf-1121-46e7-b60a-b0eeec0c0332");
        }
    }
}
