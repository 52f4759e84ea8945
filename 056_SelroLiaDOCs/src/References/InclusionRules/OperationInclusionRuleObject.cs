/*
 * A rule for manufacturing operations that keeps its rule elements and associated parameters as
 * serialized text fields and loads them into cached collections on first use. One operation
 * parameters element inside the rule elements backs the department, piece time and preparation
 * time properties, so setting those properties edits that element. Changing the source reference
 * or the objects list drops the caches and raises DataChanged. Edits reach the stored fields only
 * through SaveRuleElements and SaveAssociatedParameters while the object is being changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ManufactureRoute;
using SelroLia.DOCs.References.ManufacturePositions;

namespace SelroLia.DOCs.References.InclusionRules
{
    public class OperationInclusionRuleObject : InclusionRuleObject, IInclusionRuleElementsCollectionOwner, IAssociatedParametersCollectionOwner
    {
        /// <summary>
        /// Deserialized form of the RuleElements text, null until GetRuleElements first runs.
        /// </summary>
        private InclusionRuleElementsCollection _collection;
        private AssociatedParametersCollection _associatedParameters;
        /// <summary>
        /// Operation parameters element taken from or added to _collection. It is reset to null
        /// when the source changes, so it is looked up again on next use.
        /// </summary>
        private OperationParametersInclusionRuleElement _operationParameters;

        public event EventHandler DataChanged;

        public bool IsReadOnly
        {
            get
            {
                // Read-only outside edit mode, and also in edit mode while no source reference is
                // set.
                return !this.Changing || ReferenceForRule == null;
            }
        }

        /// <summary>
        /// The cached collections are cleared in place, so anyone holding them sees the emptied
        /// state. The stored text fields are not touched here, so the cleared state persists only
        /// if a save method runs afterwards.
        /// </summary>
        protected override void OnSourceReferenceChanged()
        {
            if (_associatedParameters != null && _associatedParameters.Any())
                _associatedParameters.Clear();
            if (_collection != null && _collection.Any())
                _collection.Clear();
            _operationParameters = null;
            RaiseEventHandler(DataChanged, this, EventArgs.Empty);
        }

        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);
            // A change of the objects list resets the rule the same way as a change of source
            // reference, because the operation element's objects path is parsed from that list.
            if (p != null && p.ParameterInfo.Guid == OperationInclusionRuleObject.FieldKeys.ObjectsList)
                OnSourceReferenceChanged();
        }

        ParameterGroup IInclusionRuleElementsCollectionOwner.SourceReference => ReferenceForRule;

        public ClassObject TargetClass => null;

        public InclusionRuleElementsCollection GetRuleElements()
        {
            if (_collection != null)
                return _collection;

            _collection = new InclusionRuleElementsCollection(this);
            // An empty RuleElements field leaves the new collection empty instead of deserializing
            // it.
            if (!string.IsNullOrEmpty(RuleElements.Value))
                _collection.Deserialize(RuleElements.Value);

            return _collection;
        }

        /// <summary>
        /// Contains compares types exactly, so only these two element types are accepted and their
        /// subclasses are refused.
        /// </summary>
        static Type[] AllowedRuleElementTypes = new Type[] {
                typeof(OperationParametersInclusionRuleElement),
                typeof(ResourceInclusionRuleElement)
            };

        bool IInclusionRuleElementsCollectionOwner.CanContains(Type inclusionRuleElementType)
        {
            return AllowedRuleElementTypes.Contains(inclusionRuleElementType);
        }

        ServerConnection IInclusionRuleElementsCollectionOwner.Connection => Reference.Connection;

        public void SaveRuleElements()
        {
            // Outside edit mode, or before the collection was ever loaded, nothing is written and
            // the stored text stays as it was.
            if (this.Changing && _collection != null)
                RuleElements.Value = _collection.Serialize();
        }

        public AssociatedParametersCollection GetAssociatedParameters()
        {
            if (_associatedParameters == null)
            {
                _associatedParameters = new AssociatedParametersCollection();

                // Deserialized only on the first call; a blank or whitespace field gives an empty
                // collection.
                if (!String.IsNullOrWhiteSpace(AssociatedParameters.Value))
                {
                    _associatedParameters.Deserialize(AssociatedParameters.Value, Reference.Connection, null);
                }
            }
            return _associatedParameters;
        }

        public ParameterInfoCollection TargetParameters
        {
            get
            {
                // Target parameters come from the one-to-many table of the manufacture positions
                // reference whose identifier equals the manufacture route reference identifier.
                // Five fields are left out: name, piece time, preparation time and the two units,
                // which the operation element handles through its own properties.
                var routeNodesGroup = Reference.Connection.ReferenceCatalog.Find(ManufacturePositionsReference.ReferenceId)
                    .Description.OneToManyTables.FirstOrDefault(p => p.Guid == ManufactureRouteReference.ReferenceId);
                var specialParameters = new Guid[]
                {
                    RouteNodeObject.FieldKeys.Name, RouteNodeObject.FieldKeys.PieceTime, RouteNodeObject.FieldKeys.PrepTime,
                    RouteNodeObject.FieldKeys.PieceUnit, RouteNodeObject.FieldKeys.PrepUnit,
                };
                var parameters = routeNodesGroup.OneToOneParameters.Where(p => !specialParameters.Contains(p.Guid));
                return new ParameterInfoCollection(Reference.Connection, parameters);
            }
        }

        /// <summary>
        /// Null while no source reference is set.
        /// </summary>
        public ParameterInfoCollection SourceParameters => ReferenceForRule?.OneToOneParameters;

        public bool SupportConvertibility => true;

        public void SaveAssociatedParameters(IEnumerable<AssociatedParameterInfo> associatedParameters)
        {
            // The cache is replaced even outside edit mode, but the text field is written only
            // while the object is being changed, so otherwise the new list lives only in memory.
            _associatedParameters = new AssociatedParametersCollection(associatedParameters);
            if (this.Changing)
                AssociatedParameters.Value = _associatedParameters.Seriliaze(Reference.Connection);
        }

        private OperationParametersInclusionRuleElement OperationParameters
        {
            get
            {
                // Built once. The first operation parameters element already in the rule elements
                // is reused, or else a new one with default value sources is added to the
                // collection.
                if (_operationParameters == null)
                {
                    var coll = GetRuleElements();

                    var element = coll.OfType<OperationParametersInclusionRuleElement>().FirstOrDefault();
                    if (element == null)
                    {
                        element = new OperationParametersInclusionRuleElement(coll);
                        element.SetDefaultValueSource();
                        coll.AddRule(element);
                    }
                    ReferencePath path;

                    // The objects path is parsed again from the objects list each time the element
                    // is rebuilt. Text that does not parse leaves the path null, and the operation
                    // reference is cleared either way.
                    if (ReferencePath.TryParse(this.ObjectsList.Value, Reference.Connection, out path))
                        element.ObjectsPath = path;
                    else element.ObjectsPath = null;
                    element.OperationReference = null;
                    _operationParameters = element;
                }
                return _operationParameters;
            }
        }

        /// <summary>
        /// These pass-through properties edit the cached element inside the rule elements
        /// collection, so their values reach storage only when SaveRuleElements serializes that
        /// collection.
        /// </summary>
        public ValueSource DepartmentSource
        {
            get
            {
                return OperationParameters.DepartmentSource;
            }
            set
            {
                OperationParameters.DepartmentSource = value;
            }
        }

        public ReferencePath DepartmentPath
        {
            get
            {
                return OperationParameters.DepartmentPath;
            }
            set
            {
                OperationParameters.DepartmentPath = value;
            }
        }

        public bool DepartmentParentSearch
        {
            get
            {
                return OperationParameters.DepartmentParentSearch;
            }
            set
            {
                OperationParameters.DepartmentParentSearch = value;
            }
        }

        public ReferencePath PieceTimePath
        {
            get
            {
                return OperationParameters.PieceTimePath;
            }
            set
            {
                OperationParameters.PieceTimePath = value;
            }
        }

        public ValueSource PieceTimeUnitSource
        {
            get
            {
                return OperationParameters.PieceTimeUnitSource;
            }
            set
            {
                OperationParameters.PieceTimeUnitSource = value;
            }
        }

        public ReferencePath PieceTimeUnitPath
        {
            get
            {
                return OperationParameters.PieceTimeUnitPath;
            }
            set
            {
                OperationParameters.PieceTimeUnitPath = value;
            }
        }

        public SelroLia.DOCs.Model.References.Units.Unit PieceTimeDefaultUnit
        {
            get
            {
                return OperationParameters.PieceTimeDefaultUnit;
            }
            set
            {
                OperationParameters.PieceTimeDefaultUnit = value;
            }
        }

        public ReferencePath PrepTimePath
        {
            get
            {
                return OperationParameters.PrepTimePath;
            }
            set
            {
                OperationParameters.PrepTimePath = value;
            }
        }

        public ValueSource PrepTimeUnitSource
        {
            get
            {
                return OperationParameters.PrepTimeUnitSource;
            }
            set
            {
                OperationParameters.PrepTimeUnitSource = value;
            }
        }

        public ReferencePath PrepTimeUnitPath
        {
            get
            {
                return OperationParameters.PrepTimeUnitPath;
            }
            set
            {
                OperationParameters.PrepTimeUnitPath = value;
            }
        }

        public SelroLia.DOCs.Model.References.Units.Unit PrepTimeDefaultUnit
        {
            get
            {
                return OperationParameters.PrepTimeDefaultUnit;
            }
            set
            {
                OperationParameters.PrepTimeDefaultUnit = value;
            }
        }

        internal OperationInclusionRuleObject(InclusionRulesReference reference)
            : base(reference)
        {
        }
    }
}
