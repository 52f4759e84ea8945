/*
 * Holds a search filter: a tree of term items (Terms) bound to a reference and a master parameter
 * group, plus variables, an optional values table and search rules attached to term items. The
 * property setters keep the bound reference, master group and connection in step, and rebinding
 * clears any existing terms. Search rules live in one dictionary keyed by a "top" item (the root
 * group or an Else item) found by FindTopTermGroupItemForSearchRules, while each rule's Owner
 * names the item it was added to. The filter converts to a server LoadSettingsFilter, either
 * synchronously or asynchronously with formula values computed first, and round-trips through
 * custom XML in ReadXml and WriteXml.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Helpers;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Search.Rules;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.WCFExtensions.DataSerializers;

using Strings = SelroLia.DOCs.Resources.Strings.Messages;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfoCollection = SelroLia.DOCs.Model.Structure.ParameterInfoCollection;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Search
{
    public class Filter : IXmlSerializable, ICloneable, IDisposable
    {
        /// <summary>
        /// Rule lists keyed by the top item computed for a rule's owner (the root Terms or an Else
        /// item); a rule's position in the list is its order, and the list may hold null padding
        /// from AddSearchRuleByOrder.
        /// </summary>
        private readonly Dictionary<TermGroupItem, List<SearchRule>> _searchRules;
        private static readonly ObjectSerializationMode _defaultSerializationMode;
        private ServerConnection _connection;
        private ReferenceInfo _mainReference;
        private ReferenceInfo _sourceReference;
        private ParameterGroup _masterGroup;
        private VariableCollection _variables;
        private TermGroup _terms;
        /// <summary>
        /// Formula results computed by ToLoadSettingsFilterAsync; non-null only while that call
        /// builds the server filter, so at any other time TryGetTermFormulaValue finds nothing.
        /// </summary>
        private Dictionary<Term, object> _termFormulaValues;

        /// <summary>
        /// Registers the type with XmlSerializerManager once, before first use, so Serialize and
        /// Deserialize can handle it.
        /// </summary>
        static Filter()
        {
            XmlSerializerManager.RegisterType(typeof(Filter));
        }

        public ObjectSerializationMode SerializationMode { get; set; } = _defaultSerializationMode;

        public Filter()
        {
            _searchRules = new Dictionary<TermGroupItem, List<SearchRule>>();
        }

        public Filter(ServerConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _searchRules = new Dictionary<TermGroupItem, List<SearchRule>>();
        }

        public Filter(ReferenceInfo reference)
        {
            _searchRules = new Dictionary<TermGroupItem, List<SearchRule>>();

            // A null reference leaves the filter unbound and without a connection.
            if (reference == null)
                return;

            // The setter also sets the master group to the reference's Description; the connection
            // is then taken from the reference again.
            MainReference = reference;
            _connection = reference.Connection;
        }

        public Filter(ParameterGroup masterGroup)
        {
            _searchRules = new Dictionary<TermGroupItem, List<SearchRule>>();

            if (masterGroup == null)
                return;

            // Only a reference group, a one-to-many table or a hierarchy table can be a master
            // group; anything else throws after only the empty rule dictionary has been set.
            if (!masterGroup.IsReference && !masterGroup.IsTableOneToMany && !masterGroup.IsHierarchyTable)
                throw new ArgumentException(string.Format(Strings.ParameterGroupIsNotReference, masterGroup), nameof(masterGroup));

            MasterGroup = masterGroup;
            _connection = masterGroup.Connection;
        }

        public Filter(Filter source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // The connection and references are shared with the source; variables, terms and
            // search rules are cloned. Terms are cloned with this filter as owner, while the rule
            // dictionary keeps the source's TermGroupItem instances as keys.
            _connection = source._connection;
            _mainReference = source._mainReference;
            _sourceReference = source._sourceReference;
            _masterGroup = source._masterGroup;
            _searchRules = source.CloneSearchRules();
            SerializationMode = source.SerializationMode;

            if (source._variables != null)
                _variables = source._variables.Clone();

            if (source._terms != null)
                _terms = source._terms.Clone(this);
        }

        public ServerConnection Connection
        {
            get { return _connection; }
            set
            {
                // The connection can be set once; after that only the same instance is accepted,
                // so null or a different connection throws. MainReference, MasterGroup and ReadXml
                // write the field directly and skip this check.
                if (_connection != null && !ReferenceEquals(_connection, value))
                    throw new InvalidOperationException(Strings.ServerConnectionChangeDeniedError);

                _connection = value;
            }
        }

        public TermGroup Terms
        {
            get
            {
                // Created lazily, so reading Terms on an empty filter adds an empty root group;
                // GetLoadOptions and the conversion methods test _terms directly to avoid that.
                if (_terms == null)
                    _terms = new TermGroup(this);

                return _terms;
            }
        }

        public virtual VariableCollection Variables
        {
            get
            {
                // Created on first use through the virtual CreateVariables, which a subclass can
                // override.
                if (_variables == null)
                    _variables = CreateVariables();

                return _variables;
            }
        }

        public ReferenceInfo MainReference
        {
            get { return _mainReference; }
            set
            {
                // Setting the same reference does nothing; any change clears existing terms so
                // none remain from the old binding.
                if (_mainReference == value)
                    return;

                _mainReference = value;

                if (_terms != null)
                    _terms.Clear();

                // Unbinding also drops the master group; binding takes the master group from the
                // reference's Description and adopts the reference's connection.
                if (value == null)
                {
                    _masterGroup = null;
                    return;
                }

                _masterGroup = value.Description;
                _connection = value.Connection;
            }
        }

        public ParameterGroup MasterGroup
        {
            get { return _masterGroup; }
            set
            {
                if (_masterGroup == value)
                    return;

                _masterGroup = value;

                if (_terms != null)
                    _terms.Clear();

                if (value == null)
                {
                    _mainReference = null;
                    return;
                }

                _masterGroup = value;
                // The main reference follows from the group through ReferenceGroup.ReferenceInfo;
                // a null group unbinds both.
                _mainReference = value.ReferenceGroup.ReferenceInfo;
                _connection = value.Connection;
            }
        }

        public ReferenceInfo SourceReference
        {
            get { return _sourceReference; }
            set
            {
                // Terms are cleared only when the source reference actually changes.
                if (_sourceReference != value && _terms != null)
                    _terms.Clear();

                _sourceReference = value;
            }
        }

        public DynamicDataTable ValuesTable { get; set; }

        public void Validate(MacroContext formulaContext = null)
        {
            // Passes true to TermGroup.Validate and discards the result; IsValid passes false and
            // returns the result.
            Terms.Validate(formulaContext, true);
        }

        public virtual bool IsValid(MacroContext formulaContext = null)
        {
            return Terms.Validate(formulaContext, false);
        }

        public virtual bool Match(object obj, MacroContext formulaContext = null)
        {
            return Terms.Match(obj, formulaContext);
        }

        public ParameterInfoCollection GetParameters()
        {
            // The term tree adds the parameters it uses into the helper, which is then wrapped
            // with this filter's connection.
            var parameters = new DomainObjectCollection<ParameterInfo>.CreationHelper(0);
            Terms.GetParameters(parameters);
            return new ParameterInfoCollection(Connection, parameters);
        }

        public IEnumerable<ReferencePath> GetReferencePaths()
        {
            return GetReferencePaths(Terms);
        }

        /// <summary>
        /// Walks the term tree lazily and depth-first: an item yields its path if it is a
        /// reference-object term, and a group yields the paths of all its descendants. A null item
        /// yields nothing.
        /// </summary>
        private IEnumerable<ReferencePath> GetReferencePaths(TermGroupItem term)
        {
            if (term == null)
                yield break;

            var refObjTerm = term.AsReferenceObjectTerm;
            if (refObjTerm != null)
                yield return refObjTerm.Path;

            var termGroup = term.AsGroup;
            if (termGroup != null)
            {
                foreach (var path in termGroup.SelectMany(GetReferencePaths))
                {
                    yield return path;
                }
            }
        }

        public override string ToString()
        {
            return Terms.ToString();
        }

        public static Filter Parse(string str, ParameterGroup masterGroup)
        {
            var parser = new FilterParser(masterGroup);
            // Parse passes true to the parser; TryParse passes false and reads a null result as
            // failure.
            return parser.Parse(str, true);
        }

        public static bool TryParse(string str, ParameterGroup masterGroup, out Filter filter)
        {
            var parser = new FilterParser(masterGroup);
            // A null parser result sets filter to null and returns false.
            filter = parser.Parse(str, false);
            return filter != null;
        }

        public LoadOptionsParameters GetLoadOptions(MacroContext formulaContext = null)
        {
            // An unset or empty term tree gives null without creating Terms; otherwise the tree
            // fills loadOptions through the ref argument, which may stay null.
            if (_terms == null || _terms.Count == 0)
                return null;

            LoadOptionsParameters loadOptions = null;
            _terms.BuildLoadOptionsCore(formulaContext, ref loadOptions);

            return loadOptions;
        }

        public ConfigurationSettings GetConfigurationSettings(MacroContext formulaContext = null)
        {
            // Same pattern as GetLoadOptions: null when there are no terms, otherwise the tree
            // gathers settings through the ref argument.
            if (_terms == null || _terms.Count == 0)
                return null;

            ConfigurationSettings configurationSettings = null;
            _terms.BuildConfigurationSettingsCore(formulaContext, ref configurationSettings);

            return configurationSettings;
        }

        private LoadSettingsFilter CreateLoadSettingsFilter(MacroContext formulaContext, out ConfigurationSettings configurationSettings)
        {
            // ToServerGroup converts the term tree and may create configurationSettings on the
            // way; the caller decides how to append them. Callers check _terms first, since it is
            // dereferenced here without a check. A source reference adds its Id as SourceGroupId.
            configurationSettings = null;
            var server = new LoadSettingsFilter
            {
                Terms = _terms.ToServerGroup(formulaContext, ref configurationSettings),
                ValuesTable = ValuesTable
            };

            if (_sourceReference != null)
                server.SourceGroupId = _sourceReference.Id;

            return server;
        }

        internal LoadSettingsFilter ToLoadSettingsFilter(MacroContext formulaContext = null)
        {
            // No terms gives no server filter.
            if (_terms == null || _terms.Count == 0)
                return null;

            // Runs without precomputed formula values, so TryGetTermFormulaValue reports none
            // during this conversion.
            var server = CreateLoadSettingsFilter(formulaContext, out ConfigurationSettings configurationSettings);

            // Settings gathered during conversion are appended only when a master group is bound.
            if (_masterGroup != null)
                configurationSettings?.AppendToLoadSettingsFilter(server, _masterGroup, null);

            return server;
        }

        internal async ValueTask<LoadSettingsFilter> ToLoadSettingsFilterAsync(MacroContext formulaContext, CancellationToken token)
        {
            if (_terms == null || _terms.Count == 0)
                return null;

            LoadSettingsFilter server;
            ConfigurationSettings configurationSettings;

            try
            {
                // Formula values are computed first and held in _termFormulaValues so
                // TryGetTermFormulaValue can return them while CreateLoadSettingsFilter runs. The
                // finally block clears them even if computing or converting throws.
                _termFormulaValues = new Dictionary<Term, object>();
                await PrepareFormulaValues(formulaContext, token).ConfigureAwait(false);
                server = CreateLoadSettingsFilter(formulaContext, out configurationSettings);
            }
            finally
            {
                _termFormulaValues = null;
            }

            // Appending runs after the formula values are cleared, outside the try block.
            if (configurationSettings != null)
                await configurationSettings.AppendToLoadSettingsFilterAsync(server, _masterGroup, null, token).ConfigureAwait(false);

            return server;
        }

        /// <summary>
        /// A subclass returns false to keep variables out of the WriteXml output.
        /// </summary>
        protected virtual bool SerializeVariables
        {
            get { return true; }
        }

        protected virtual VariableCollection CreateVariables()
        {
            return new VariableCollection(_connection);
        }

        public string Serialize()
        {
            // Serializes with this filter's connection; Deserialize reads the text back with a
            // connection passed in.
            return XmlSerializerManager.Serialize(this, _connection, true, true);
        }

        public static Filter Deserialize(string xml, ServerConnection connection)
        {
            // Any deserialization failure is rethrown as InvalidOperationException, with the xml
            // text in the message and the original exception as the inner exception.
            try
            {
                return XmlSerializerManager.Deserialize<Filter>(xml, connection, true);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format(Strings.WrongFilterParseFormat, xml), e);
            }
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            // No schema is supplied; ReadXml and WriteXml define the format.
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            // Terms are dropped first, so the reference setters below have nothing to clear. The
            // connection comes from the reader.
            _terms = null;
            _connection = reader.GetConnection();

            // Every attribute is read before ReadStartElement, while the reader still sits on the
            // filter element. A Reference attribute is used only when there is a connection to
            // look it up; otherwise the filter is unbound.
            if (Guid.TryParse(reader.GetAttribute("Reference"), out var mainGroupGuid) && _connection != null)
            {
                MainReference = _connection.ReferenceCatalog.Find(mainGroupGuid);
                if (MainReference != null && Guid.TryParse(reader.GetAttribute("MasterGroup"), out var masterGroupGuid))
                {
                    // A complex hierarchy whose hierarchy group has the stored Guid uses that
                    // group; any other Guid is looked up as a one-to-many table. If that lookup
                    // gives null, the MasterGroup setter also clears MainReference.
                    if (MainReference.HierarchyType == ReferenceHierarchyType.Complex && MainReference.Description.HierarchyGroup.Guid == masterGroupGuid)
                        MasterGroup = MainReference.Description.HierarchyGroup;
                    else
                        MasterGroup = MainReference.Description.FindOneToManyTable(masterGroupGuid);
                }
            }
            else
            {
                MainReference = null;
            }

            if (Guid.TryParse(reader.GetAttribute("SourceReference"), out var sourceReferenceGuid) && _connection != null)
                SourceReference = _connection.ReferenceCatalog.Find(sourceReferenceGuid);

            string valuesTableString = reader.GetAttribute("ValuesTable");
            ValuesTable = DeserializeValuesTable(valuesTableString);

            // IsEmptyElement must be read before ReadStartElement moves past the element. An empty
            // element means no terms, so Terms is left to lazy creation.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmpty)
                return;

            // Built-in element names; ExternalTerms can extend this map with names that WriteXml
            // wrote.
            var elementNames = new Dictionary<string, Type>()
            {
                { "Group", typeof(TermGroup) },
                { "Object", typeof(ReferenceObjectTerm) },
                { "Source", typeof(SourceReferenceObjectTerm) },
                { "Quantity", typeof(QuantitySearchRule) },
                { "Grouping", typeof(GroupingSearchRule) },
                { "Ordering", typeof(OrderingSearchRule) },
            };

            if (reader.Name == "ExternalTerms")
            {
                reader.ReadStartElement();
                // Each child node is visited once. A Term whose Type cannot be resolved (GetType
                // returns null rather than throwing) or is not an allowed term type is skipped,
                // and a name already in the map makes Add throw.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string name = reader.GetAttribute("Name");
                    string typeName = reader.GetAttribute("Type");
                    if (name != null && typeName != null)
                    {
                        Type type = Type.GetType(typeName, false);
                        if (type != null && IsTermElementType(type))
                            elementNames.Add(name, type);
                    }

                    reader.Read();
                }
                reader.ReadEndElement();
            }

            // Variables are optional and sit between ExternalTerms and the terms, in the order
            // WriteXml writes them.
            if (reader.Name == "Variables")
                Variables.ReadXml(reader);

            // The new root group reads the remaining content with the combined name map, and then
            // the filter element is closed.
            _terms = new TermGroup(this);
            _terms.Read(reader, elementNames);

            reader.ReadEndElement();
        }

        private static bool IsTermElementType(Type type)
        {
            // Accepts only concrete subtypes of TermGroupItem or SearchRule, so a type named in
            // the XML can only add a kind of term or rule.
            return !type.IsAbstract
                && (typeof(TermGroupItem).IsAssignableFrom(type) || typeof(SearchRule).IsAssignableFrom(type));
        }

        /// <summary>
        /// A missing or empty attribute gives no values table.
        /// </summary>
        /// <summary>
        /// The whole text of a serialized stream, read from its start (the serializer leaves the
        /// stream at its end); DeserializeValuesTable reads the same text back.
        /// </summary>
        private static string ReadStreamText(Stream stream)
        {
            // The stream is taken over and disposed here after reading.
            using (stream)
            {
                stream.Position = 0;
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static DynamicDataTable DeserializeValuesTable(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            // Turns the attribute text back into a stream for StandardDataSerializer, reversing
            // the write path in WriteXml.
            using (MemoryStream stream = StringsHelper.GenerateStreamFromString(value))
            {
                return StandardDataSerializer.Deserialize<DynamicDataTable>(stream);
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            // MasterGroup is written only when its Id differs from the main reference's Id.
            // Without that attribute, ReadXml keeps the master group that the MainReference setter
            // derives from the reference's Description.
            if (_mainReference != null)
            {
                writer.WriteAttributeString("Reference", MainReference.Guid.ToString());
                if (_masterGroup.Id != _mainReference.Id)
                    writer.WriteAttributeString("MasterGroup", MasterGroup.Guid.ToString());
            }

            if (_sourceReference != null)
                writer.WriteAttributeString("SourceReference", _sourceReference.Guid.ToString());

            if (ValuesTable != null)
            {
                // The values table is stored as attribute text taken from its serialized stream.
                string valuesTableString = ReadStreamText(StandardDataSerializer.Serialize(ValuesTable));
                writer.WriteAttributeString("ValuesTable", valuesTableString);
            }

            if (_terms != null)
            {
                var elementNames = new Dictionary<Type, string>
                {
                    { typeof(TermGroup), "Group" },
                    { typeof(ReferenceObjectTerm), "Object" },
                    { typeof(SourceReferenceObjectTerm), "Source" },
                    { typeof(QuantitySearchRule), "Quantity" },
                    { typeof(GroupingSearchRule), "Grouping" },
                    { typeof(OrderingSearchRule), "Ordering" },
                };

                // GenerateElementNames adds a name for each term or rule type outside the built-in
                // map. Skip(previousCount) takes those additions, relying on the dictionary
                // listing them after the built-ins, and writes them with assembly-qualified type
                // names for ReadXml to resolve.
                int previousCount = elementNames.Count;
                _terms.GenerateElementNames(elementNames);

                if (elementNames.Count > previousCount)
                {
                    writer.WriteStartElement("ExternalTerms");
                    foreach (var elementName in elementNames.Skip(previousCount))
                    {
                        writer.WriteStartElement("Term");
                        writer.WriteAttributeString("Name", elementName.Value);
                        writer.WriteAttributeString("Type", elementName.Key.AssemblyQualifiedName);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                // Variables are written only when terms exist, the subclass allows it and at least
                // one variable is defined; a filter with no terms writes only attributes.
                if (SerializeVariables && _variables != null && _variables.Count > 0)
                {
                    writer.WriteStartElement("Variables");
                    _variables.WriteXml(writer);
                    writer.WriteEndElement();
                }

                // The root group writes its items inside a Terms element, using the full name map.
                writer.WriteStartElement("Terms");
                _terms.Write(writer, elementNames);
                writer.WriteEndElement();
            }
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Copies through the copy constructor; the method is virtual, so a subclass can return its
        /// own type.
        /// </summary>
        public virtual Filter Clone()
        {
            return new Filter(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the term tree is disposed; variables, rules and the values table are left as they
        /// are.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _terms?.Dispose();
        }

        public static Filter Merge(Filter firstFilter, Filter secondFilter, LogicalOperator logicalOperator = LogicalOperator.And)
        {
            return FilterMerger.Merge(firstFilter, secondFilter, logicalOperator);
        }

        public static Filter Merge(IEnumerable<Filter> filters, LogicalOperator logicalOperator = LogicalOperator.And)
        {
            if (filters == null)
                throw new ArgumentNullException(nameof(filters));

            // The first filter is taken as it is, even when null; later nulls are skipped and each
            // remaining filter is merged into the running result. An empty sequence returns null,
            // and [A, null, B] gives Merge(A, B, op). The sequence is enumerated twice.
            var filter = filters.FirstOrDefault();
            foreach (var f in filters.Skip(1).SkipNulls())
            {
                filter = Merge(filter, f, logicalOperator);
            }

            return filter;
        }

        public void MergeVariables(Filter otherFilter)
        {
            // Nothing happens when the other filter has no variables, but reading
            // otherFilter.Variables creates its collection if it is absent. Both filters must have
            // the same master group.
            if (otherFilter?.Variables == null || otherFilter.Variables.Count == 0)
                return;

            if (!Equals(MasterGroup, otherFilter.MasterGroup))
                throw new ArgumentException(nameof(MasterGroup));

            foreach (var otherVariable in otherFilter.Variables)
            {
                var myVariable = Variables.Find(otherVariable.Name);
                if (myVariable != null)
                {
                    // Two variables with the same name match when their type and array-ness agree
                    // and, if both are reference variables, their reference Guid agrees. A match
                    // only takes the other value. A mismatch first replaces this filter's uses of
                    // the name in its terms by the current value, then swaps in a clone of the
                    // other variable.
                    bool sameVariables = myVariable.Type == otherVariable.Type && myVariable.IsArray == otherVariable.IsArray;
                    if (sameVariables)
                    {
                        if (myVariable is IReferenceVariable myRefVariable)
                        {
                            if (otherVariable is IReferenceVariable otherRefVariable && myRefVariable.ReferenceGuid != otherRefVariable.ReferenceGuid)
                                sameVariables = false;
                        }
                    }

                    if (sameVariables)
                    {
                        myVariable.Value = otherVariable.Value;
                    }
                    else
                    {
                        Terms.ReplaceVariableByValue(otherVariable.Name);
                        Variables.Remove(myVariable);
                        Variables.Add(otherVariable.Clone());
                    }
                }
                else
                {
                    // Unknown names are added as clones, so the variable instance is not shared
                    // between the filters.
                    Variables.Add(otherVariable.Clone());
                }
            }
        }

        public void Merge(Filter filter, LogicalOperator logicalOperator = LogicalOperator.And)
        {
            // A null or empty filter adds nothing; a different master group throws.
            if (filter == null || filter.Terms.Count == 0)
                return;

            if (MasterGroup != filter.MasterGroup)
                throw new ArgumentException(string.Format(Strings.UnexpectedFilterMasterGroupError, MasterGroup), nameof(filter));

            TermGroupItem termGroupItem;
            // A single item is cloned alone, not wrapped in a copy of its root group. The clone is
            // created with this filter's Terms as owner and then takes the requested logical
            // operator. The other filter's search rules are not copied here.
            if (filter.Terms.Count == 1)
                termGroupItem = filter.Terms[0].Clone(Terms);
            else
                termGroupItem = filter.Terms.Clone(Terms);

            termGroupItem.LogicalOperator = logicalOperator;
        }

        internal object Convert(object obj, Term term)
        {
            // A null term leaves obj unchanged; otherwise ConvertCore decides, and it returns obj
            // unless a subclass overrides it.
            return term == null ? obj : ConvertCore(obj, term);
        }

        protected virtual object ConvertCore(object obj, Term term)
        {
            return obj;
        }

        internal bool TryGetTermFormulaValue(Term term, out object result)
        {
            result = null;
            // Outside ToLoadSettingsFilterAsync there are no cached values, so this returns false
            // with result null.
            if (_termFormulaValues == null)
                return false;

            return _termFormulaValues.TryGetValue(term, out result);
        }

        private async ValueTask PrepareFormulaValues(MacroContext formulaContext, CancellationToken token)
        {
            // Formula terms are collected first, then evaluated one at a time in tree order, each
            // awaited before the next starts.
            var termsWithFormula = new List<Term>();
            PrepareFormulaValues(Terms, termsWithFormula);

            foreach (var trm in termsWithFormula)
            {
                _termFormulaValues[trm] = await trm.CalculateFormulaValueAsync(formulaContext, token).ConfigureAwait(false);
            }
        }

        internal static void PrepareFormulaValues(TermGroup termGroup, List<Term> termsWithFormula)
        {
            // Recurses into every nested TermGroup; any other item is collected only when it is a
            // Term whose Value is a FormulaMacro.
            foreach (var child in termGroup)
            {
                if (child is TermGroup childGroup)
                    PrepareFormulaValues(childGroup, termsWithFormula);
                else if (child is Term term && term.Value is FormulaMacro)
                    termsWithFormula.Add(term);
            }
        }

        public IReadOnlyCollection<SearchRule> GetSearchRulesOfElseGroup(int elseGroupOrder)
        {
            // Number 1 means the rules stored under the root Terms. For a higher number the
            // counter advances on every top-level item, so the item at 1-based position
            // elseGroupOrder - 1 is chosen if its operator is Else. For example, 3 gives order 2,
            // which matches the second top-level item. No match returns an empty collection.
            if (elseGroupOrder == 1)
            {
                return GetSearchRulesFromDictionary(Terms);
            }

            int order = elseGroupOrder - 1;
            int currentElseOrder = 1;
            foreach (var term in Terms)
            {
                if (term.LogicalOperator == LogicalOperator.Else && order == currentElseOrder)
                {
                    return GetSearchRulesFromDictionary(term);
                }

                currentElseOrder++;
            }

            return Array.Empty<SearchRule>();
        }

        public IReadOnlyCollection<SearchRule> GetSearchRulesOfElseGroup(TermGroupItem elseTermGroupItem)
        {
            // Only an Else item can key its own rule list; any other item gives an empty
            // collection.
            if (elseTermGroupItem.LogicalOperator != LogicalOperator.Else)
                return Array.Empty<SearchRule>();

            return GetSearchRulesFromDictionary(elseTermGroupItem);
        }

        private IReadOnlyCollection<SearchRule> GetSearchRulesFromDictionary(TermGroupItem termGroupItem)
        {
            // Returns the stored list for that key as read-only, without descending into children.
            if (_searchRules.TryGetValue(termGroupItem, out var searchRules))
            {
                return searchRules.TakeReadOnlyCollection();
            }
            return Array.Empty<SearchRule>();
        }

        public IReadOnlyCollection<SearchRule> GetSearchRules(TermGroupItem termGroupItem)
        {
            if (termGroupItem == null)
                throw new ArgumentNullException(nameof(termGroupItem));

            var result = new List<SearchRule>();

            // Scans every stored list and keeps the rules whose Owner is exactly this item,
            // whichever top item stores them.
            result.AddRange(_searchRules.SelectMany(x => x.Value).Where(x => x.Owner == termGroupItem));

            return new ReadOnlyCollection<SearchRule>(result);
        }

        public IReadOnlyCollection<SearchRule> GetAllSearchRules(TermGroupItem termGroupItem)
        {
            var result = GetSearchRules(termGroupItem);

            // A non-group item has only its own rules; a group adds the rules of all its
            // descendants, and Union removes duplicates.
            if (!(termGroupItem is TermGroup termGroup))
                return result;

            foreach (var subTermItem in termGroup)
            {
                result = result.Union(GetAllSearchRules(subTermItem)).TakeReadOnlyCollection();
            }

            return result;
        }

        public void AddSearchRule(TermGroupItem termGroupItem, SearchRule searchRule)
        {
            AddSearchRules(termGroupItem, new[] { searchRule });
        }

        internal void AddSearchRuleByOrder(TermGroupItem termGroupItem, SearchRule searchRule, int order)
        {
            // order is a position in the top item's list; consecutive rules take consecutive
            // positions.
            AddSearchRulesCore(termGroupItem, new[] { searchRule }, order);
        }

        public void AddSearchRules(TermGroupItem termGroupItem, IEnumerable<SearchRule> searchRules)
        {
            // -1 means append.
            AddSearchRulesCore(termGroupItem, searchRules, -1);
        }

        private void AddSearchRulesCore(TermGroupItem termGroupItem, IEnumerable<SearchRule> searchRules, int order)
        {
            if (termGroupItem == null)
                throw new ArgumentNullException(nameof(termGroupItem));

            // Every rule must be unowned; one owned rule makes the whole call throw before any
            // rule is attached. The top item is computed once from termGroupItem, while each
            // rule's Owner is set to termGroupItem itself.
            if (searchRules.Any(x => x.Owner != null))
                throw new InvalidOperationException(Strings.SearchRulesHasAnOwnersError);

            int currentOrder = order;
            TermGroupItem topOwner = FindTopTermGroupItemForSearchRules(termGroupItem);
            foreach (var searchRule in searchRules)
            {
                searchRule.Owner = termGroupItem;
                AttachSearchRule(topOwner, searchRule, currentOrder);

                // Only positional inserts advance the order; appends keep -1.
                if (currentOrder >= 0)
                    currentOrder++;
            }
        }

        private void AttachSearchRule(TermGroupItem termGroupItem, SearchRule searchRule, int order)
        {
            if (termGroupItem == null)
                throw new ArgumentNullException(nameof(termGroupItem));

            // The key must be an item with no owner or an Else item, which are the only kinds of
            // result FindTopTermGroupItemForSearchRules returns.
            if (termGroupItem.Owner != null && termGroupItem.LogicalOperator != LogicalOperator.Else)
                throw new InvalidOperationException();

            if (!_searchRules.TryGetValue(termGroupItem, out var searchRules))
            {
                searchRules = new List<SearchRule>();
                _searchRules.Add(termGroupItem, searchRules);
            }

            // A positional insert pads the list with nulls up to order and overwrites that slot;
            // order 3 on an empty list gives [null, null, null, rule].
            if (order >= 0)
            {
                while (searchRules.Count <= order)
                    searchRules.Add(null);

                searchRules[order] = searchRule;
            }
            else
                searchRules.Add(searchRule);
        }

        public void RemoveSearchRule(SearchRule searchRule)
        {
            if (searchRule == null)
                throw new ArgumentNullException(nameof(searchRule));

            // An unowned rule is not stored, so there is nothing to remove.
            var owner = searchRule.Owner;
            if (owner == null)
                return;

            var ownerTop = FindTopTermGroupItemForSearchRules(owner);
            var ruleTop = GetTopOwnerOfSearchRule(searchRule);

            // The list holding the rule must be the one its owner's current place in the tree maps
            // to; otherwise the call throws. GetTopOwnerOfSearchRule also throws when no list
            // holds the rule.
            if (ownerTop != ruleTop)
                throw new InvalidOperationException(Strings.SearchRuleWrongOwnerError);

            RemoveSearchRuleForce(ruleTop, searchRule);
        }

        internal void RemoveSearchRuleForce(TermGroupItem termGroupItem, SearchRule searchRule)
        {
            // The indexer throws if the item has no list, and a rule missing from the list throws
            // too. An emptied list is removed, so lookups treat the item as having no rules.
            var searchRulesList = _searchRules[termGroupItem];
            if (searchRulesList.Remove(searchRule))
            {
                if (searchRulesList.Count == 0)
                    _searchRules.Remove(termGroupItem);
            }
            else
                throw new InvalidOperationException(nameof(searchRulesList));

            // Clearing Owner lets the rule be added again.
            searchRule.Owner = null;
        }

        private static TermGroupItem FindTopTermGroupItemForSearchRules(TermGroupItem termGroupItem)
        {
            // Climbs from the item towards the root. At each level it scans the owner's children
            // up to the current item, remembering the last Else child seen (the current item
            // counts if it is Else itself). If an Else child was seen, it is the result; if not,
            // the owner becomes the current item and the climb continues. Example: for root [A,
            // B(Else), C], C gives B and A gives the root group. An item with no owner returns
            // itself.
            TermGroupItem lastTermGroupItem = termGroupItem;
            TermGroupItem topTermGroupItem = termGroupItem;
            TermGroup owner = topTermGroupItem.Owner;

            TermGroupItem elseOwner = null;
            while (owner != null)
            {
                bool afterTermGroupItem = false;
                bool elseExists = false;
                topTermGroupItem = null;
                foreach (var child in owner)
                {
                    if (child.LogicalOperator == LogicalOperator.Else)
                    {
                        elseOwner = child;
                        elseExists = true;
                    }

                    if (!afterTermGroupItem && child == lastTermGroupItem)
                    {
                        if (elseExists)
                            topTermGroupItem = elseOwner;
                        else
                            lastTermGroupItem = owner;
                        break;
                    }
                }

                if (topTermGroupItem != null)
                    break;

                topTermGroupItem = owner;
                owner = owner.Owner;
            }

            return topTermGroupItem;
        }

        private TermGroupItem GetTopOwnerOfSearchRule(SearchRule searchRule)
        {
            // Finds the key whose list contains the rule; First throws if no list does.
            return _searchRules.Where(x => x.Value.Contains(searchRule)).Select(x => x.Key).First();
        }

        internal int GetOrderOfSearchRule(SearchRule searchRule)
        {
            // Returns the rule's index in whichever list holds it, counting null padding, and
            // throws if no list holds it.
            foreach (var searchRuleDictElement in _searchRules)
            {
                int order = searchRuleDictElement.Value.IndexOf(searchRule);

                if (order >= 0)
                    return order;
            }

            throw new InvalidOperationException();
        }

        public void ChangeSearchRuleOwner(TermGroupItem termGroupItem, SearchRule searchRule)
        {
            ChangeSearchRulesOwner(termGroupItem, new[] { searchRule });
        }

        public void ChangeSearchRulesOwner(TermGroupItem termGroupItem, IEnumerable<SearchRule> searchRules)
        {
            // A rule whose top item changes moves to the end of the new list, so its position is
            // not kept; a rule that stays under the same top item keeps its slot. Owner is set in
            // both cases.
            var topOwner = FindTopTermGroupItemForSearchRules(termGroupItem);
            foreach (var searchRule in searchRules)
            {
                var currentTopOwner = GetTopOwnerOfSearchRule(searchRule);

                if (currentTopOwner != topOwner)
                {
                    RemoveSearchRuleForce(currentTopOwner, searchRule);

                    if (!_searchRules.TryGetValue(topOwner, out var searchRulesList))
                    {
                        searchRulesList = new List<SearchRule>();
                        _searchRules.Add(topOwner, searchRulesList);
                    }

                    searchRulesList.Add(searchRule);
                }

                searchRule.Owner = termGroupItem;
            }
        }

        internal List<Data.Search.Rules.SearchRule> ToServerSearchRules(TermGroupItem termGroupItem = null)
        {
            // Defaults to the root Terms; a key with no list gives null rather than an empty list.
            var topOwner = termGroupItem ?? Terms;
            if (!_searchRules.TryGetValue(topOwner, out var searchRules))
                return null;

            return searchRules.Select(x => x.ToServerSearchRule()).ToList();
        }

        internal Dictionary<TermGroupItem, List<SearchRule>> CloneSearchRules()
        {
            // Rules are cloned, but the keys stay the same TermGroupItem instances.
            var result = new Dictionary<TermGroupItem, List<SearchRule>>(_searchRules.Count);
            CloneSearchRulesInto(result);

            return result;
        }

        internal void MergeSearchRules(Filter otherFilter)
        {
            // Copies the other filter's lists under their existing keys (Add throws on a key
            // already present here), then rekeys the other filter's root list to this filter's
            // root.
            otherFilter.CloneSearchRulesInto(_searchRules);
            ReplaceSearchRuleOwner(otherFilter.Terms, Terms);
        }

        private void CloneSearchRulesInto(Dictionary<TermGroupItem, List<SearchRule>> targetDictionary)
        {
            foreach (var item in _searchRules)
            {
                var searchRulesList = item.Value;
                var searchRulesListClone = new List<SearchRule>(searchRulesList.Count);
                foreach (var searchRule in searchRulesList)
                {
                    searchRulesListClone.Add((SearchRule)searchRule.Clone());
                }

                targetDictionary.Add(item.Key, searchRulesListClone);
            }
        }

        internal void ReplaceSearchRuleOwner(TermGroupItem prevOwner, TermGroupItem newOwner)
        {
            // Moves the list from prevOwner to newOwner (Add throws if newOwner already has a
            // list), then sets Owner to newOwner on each rule owned exactly by prevOwner; rules
            // owned by nested items keep their owners.
            if (_searchRules.TryGetValue(prevOwner, out var searchRulesList))
            {
                _searchRules.Remove(prevOwner);
                _searchRules.Add(newOwner, searchRulesList);
            }

            GetSearchRules(prevOwner).ForEach(x => x.Owner = newOwner);
        }
    }
}
