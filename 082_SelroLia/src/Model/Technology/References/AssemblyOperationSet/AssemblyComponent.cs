/*
 * Models the components of an assembly operation. Each AssemblyComponent is a record in an
 * OperationSetReference. Its amount, rest, unit, position, name and denotation are stored in
 * parameters keyed by fixed GUIDs, and it has an optional one-to-one link to a nomenclature
 * product. Before a component is saved, it recomputes its rest by subtracting what the steps of
 * its master AssemblyTechnologicalOperation consume of it. The reference turns every
 * OperationSetType class into an AssemblyComponent, and its nested factory builds both the
 * reference and its OperationSetTypes class tree from the same master parameter group.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.DomainObjectManagers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Special;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.DataUpdaters;
using SelroLia.Model.Technology.References.ProductStructure;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters;
using SelroLia.Model.Technology.Technics;

namespace SelroLia.Model.Technology.References.AssemblyOperationSet
{
    #region Компонента сборки

    public class AssemblyComponent : SpecialReferenceObject<OperationSetReference>
    {
        /// <summary>
        /// Guards RecalculateRest: once true, further calls return at once, so the rest is computed
        /// at most once while the flag stays set. Nothing in this class resets it to false.
        /// </summary>
        public bool IsRestRecalculated { get; set; }

        /// <summary>
        /// Recomputes Rest before the base save logic runs, so the saved value reflects current
        /// step consumption.
        /// </summary>
        protected override bool OnSaving()
        {
            RecalculateRest();

            return base.OnSaving();
        }

        /// <summary>
        /// Sets Rest to Amount minus the ComponentAmount of every DSETechnologicalParameter in the
        /// master operation's steps whose ComponentGuid equals this object's GUID. For example,
        /// Amount 10 with matching parameters of 3 and 4 in two steps gives Rest 3. No lower bound
        /// is applied, so 10 against 12 consumed gives -2.
        /// </summary>
        public void RecalculateRest()
        {
            if (IsRestRecalculated) return;

            // When PreventChange is set, Rest keeps its stored value and the flag is not raised,
            // so a later call can still compute it.
            if (this.PreventChange) return;

            AssemblyTechnologicalOperation tp = MasterObject as AssemblyTechnologicalOperation;
            // A component whose master is not an assembly operation keeps its stored Rest, and the
            // flag stays false.
            if (tp == null) return;

            // Starts from the full amount so the loop below only subtracts.
            Rest = Amount;
            
            foreach (StructuredTechnologicalStep step in tp.GetSteps(true))
            {
                // Loads the step's parameter objects before filtering them by type.
                step.Parameters.Objects.Load();

                foreach (DSETechnologicalParameter asmPrm in step.Parameters.Objects.OfType<DSETechnologicalParameter>())
                {
                    // Matches by this object's system GUID; parameters that point at other
                    // components are skipped.
                    if (asmPrm.ComponentGuid == this.SystemFields.Guid)
                        Rest -= asmPrm.ComponentAmount;
                }
            }

            IsRestRecalculated = true;
        }

        /// <summary>
        /// GUIDs of the parameters read and written by the typed properties below.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid
                Amount = new Guid("535905c3-d521-47d5-8660-51456a96fb36"),
                Position = new Guid("c35df478-bae1-45a6-8791-dce097d017db"),
                Name = new Guid("dcfeaca5-f77a-4077-ab33-36a111a35c47"),
                Denotation = new Guid("2432214d-f7c0-4c80-bc00-e730d7fa7d6e"),
                Rest = new Guid("6b097d0e-d4a8-4959-b885-cf99ffde1bc0"),
                Unit = new Guid("fa6cfb81-4f97-410b-bb34-8d78769c2439"); 
        }

        public class LinkKeys
        {
            public static readonly Guid
                Product = new Guid("9f508c29-bc4d-4d8e-a2cf-897d8a778edc");
        }

        /// <summary>
        /// Internal, so components are created through OperationSetReference, which passes itself
        /// in.
        /// </summary>
        internal AssemblyComponent( OperationSetReference reference )
            : base( reference )
        {
        }

        public OperationSetType Class
        {
            get
            {
                return ( OperationSetType )base.Class;
            }
        }

        public double Amount
        {
            get
            {
                // Each property casts the indexed parameter to a concrete parameter type; a
                // parameter of another type makes the cast throw InvalidCastException.
                return ( ( DoubleParameter )this[ FieldKeys.Amount ] ).Value;
            }
            set
            {
                ( ( DoubleParameter )this[ FieldKeys.Amount ] ).Value = value;
            }
        }

        public double Rest
        {
            get
            {
                return ( ( DoubleParameter )this[ FieldKeys.Rest ] ).Value;
            }
            set
            {
                ( ( DoubleParameter )this[ FieldKeys.Rest ] ).Value = value;
            }
        }

        public string Unit
        {
            get
            {
                return ( ( StringParameter )this[ FieldKeys.Unit ] ).Value;
            }
            set
            {
                ( ( StringParameter )this[ FieldKeys.Unit ] ).Value = value;
            }
        }

        public int Position
        {
            get
            {
                return ( ( Int32Parameter )this[ FieldKeys.Position ] ).Value;
            }
            set
            {
                ( ( Int32Parameter )this[ FieldKeys.Position ] ).Value = value;
            }
        }

        public string Name
        {
            get
            {
                return ( ( StringParameter )this[ FieldKeys.Name ] ).Value;
            }
            set
            {
                ( ( StringParameter )this[ FieldKeys.Name ] ).Value = value;
            }
        }

        public string Denotation
        {
            get
            {
                return ( ( StringParameter )this[ FieldKeys.Denotation ] ).Value;
            }
            set
            {
                ( ( StringParameter )this[ FieldKeys.Denotation ] ).Value = value;
            }
        }

        public NomenclatureReferenceObject Product
        {
            get
            {
                // Null when the product link group is absent or the linked object is not a
                // nomenclature object; the setter does nothing when the group is absent.
                return ProductLink?.LinkedObject as NomenclatureReferenceObject;
            }
            set
            {
                ProductLink?.SetLinkedObject( value );
            }
        }

        public OneToOneLink ProductLink
        {
            get
            {
                // Checks for the link group first so that a class without the product link yields
                // null.
                return Links.ToOne.LinkGroups.Find( LinkKeys.Product ) == null ? null : Links.ToOne[ LinkKeys.Product ];
            }
        }

    }

    #endregion

    #region Ссылка на операцию сборки РТП

    public class OperationSetReference : SpecialReference<AssemblyComponent>
    {
        public new OperationSetTypes Classes
        {
            get
            {
                return ( OperationSetTypes )base.Classes;
            }
        }

        private OperationSetReference( ParameterGroup masterGroup )
            : base( masterGroup )
        {
        }

        /// <summary>
        /// Returns null for classes that are not OperationSetType; every OperationSetType class,
        /// whether or not it inherits OperationSetElement, yields an AssemblyComponent bound to
        /// this reference.
        /// </summary>
        protected override AssemblyComponent CreateReferenceObjectForClass( ClassObject classObject )
        {
            OperationSetType type = classObject as OperationSetType;

            if ( type == null ) return null;
            bool isOperationSetElement = type.IsOperationSetElement;

            return new AssemblyComponent( this );
        }

        public class Factory : SpecialReferenceFactory<OperationSetReference, OperationSetTypes>
        {
            internal Factory()
            {
            }

            /// <summary>
            /// Both factory methods take the same master parameter group, one building the
            /// reference and the other its class tree.
            /// </summary>
            public override OperationSetReference CreateReference( ParameterGroup masterGroup )
            {
                return new OperationSetReference( masterGroup );
            }

            public override OperationSetTypes CreateClassTree( ParameterGroup masterGroup )
            {
                return new OperationSetTypes( masterGroup );
            }
        }
    }
    #endregion

    #region Наименование классов МС Компонентов сборки

    public class OperationSetType : ClassObject
    {
        internal OperationSetType( OperationSetTypes owner )
            : base( owner )
        {
        }

        public new OperationSetTypes Classes
        {
            get
            {
                return ( OperationSetTypes )base.Classes;
            }
        }

        public bool IsOperationSetElement
        {
            get
            {
                // True when IsInherit reports that this class inherits the class keyed by
                // OperationSetElement.
                return IsInherit( OperationSetTypes.Keys.OperationSetElement  );
            }
        }
    }

    public class OperationSetTypes : SpecialClassTree<OperationSetType>
    {
        public class Keys
        {
            public static readonly Guid
                OperationSetElement = new Guid("4b670fa7-48b9-4fbb-8e1e-5232941db92d");
        }

        internal OperationSetTypes( ParameterGroup group )
            : base( group )
        {
        }

        /// <summary>
        /// The class GUID is not consulted: every class in this tree becomes an OperationSetType.
        /// </summary>
        protected override OperationSetType CreateClassObject( Guid classGuid )
        {
            return new OperationSetType( this );
        }

        public OperationSetType OperationSetElement
        {
            get
            {
                return Find( Keys.OperationSetElement );
            }
        }
    }

    #endregion
}
