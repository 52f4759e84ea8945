/*
 * Defines the variable model: an abstract base with a name, comment and connection, a subclass
 * that holds arrays of scalar values, and a collection that owns variables, keeps their names
 * unique regardless of case and serializes them to XML. XML element names come from two maps built
 * lazily between variable types and tags such as Int32Nullable or StringArray, plus reference
 * variable types listed by ReferenceVariableManager. Adding a variable to a collection sets its
 * Variables back-reference and copies the collection's connection, and removing it clears the
 * back-reference. Setting Value on any variable calls SetValue and then raises the owning
 * collection's VariableValueChanged event with the old value. Writing emits an optional External
 * alias section, then Variables, then an optional Form element, and reading expects them in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.PartsLibrary;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public abstract class Variable : ICloneable
    {
        /// <summary>
        /// These are the scalar types allowed as T for Variable&lt;T&gt; and
        /// VariableArray&lt;T&gt;, whose constructors throw NotSupportedException for any other
        /// type. Each entry gives two XML names in the maps, one for the single value and one with
        /// an "Array" suffix.
        /// </summary>
        public static readonly HashSet<Type> SupportedTypes = new HashSet<Type>()
        {
            typeof(int),
            typeof(int?),

            typeof(long),
            typeof(long?),

            typeof(DateTime),
            typeof(DateTime?),

            typeof(string),

            typeof(float),
            typeof(float?),

            typeof(double),
            typeof(double?),

            typeof(decimal),
            typeof(decimal?),

            typeof(bool),
            typeof(bool?),

            typeof(Guid),
            typeof(Guid?)
        };

        /// <summary>
        /// Built once, on first access, from SupportedTypes and the reference variable registry,
        /// and then reused for every later read or write.
        /// </summary>
        private static Dictionary<Type, string> _serializeTypes = null;
        internal static Dictionary<Type, string> SerializeTypes
        {
            get
            {
                // VariableCollection.WriteXml copies this map before adding "ExVarN" entries, so
                // those additions last only for one write.
                return _serializeTypes ?? (_serializeTypes = GetSerializeTypes());
            }
        }

        private static Dictionary<String, Type> _deserializeTypes = null;
        internal static Dictionary<String, Type> DeserializeTypes
        {
            get
            {
                // VariableCollection.ReadXml copies this map before adding aliases from the
                // External section, so an alias lasts only for the document that declared it.
                return _deserializeTypes ?? (_deserializeTypes = GetDeserializeTypes());
            }
        }

        /// <summary>
        /// Starts empty so that Name and ToString have a value before one is assigned; Read can
        /// still set it to null when the Name attribute is missing.
        /// </summary>
        private string _name = string.Empty;
        private string _comment;

        public abstract Type Type { get; }
        public abstract bool IsNull { get; }

        #region Constructors

        protected Variable()
        {
        }

        /// <summary>
        /// Copies Connection, name and comment but not the Variables back-reference, so a clone
        /// starts outside any collection and can be added to one.
        /// </summary>
        protected Variable(Variable source)
        {
            Connection = source.Connection;
            _name = source._name;
            _comment = source._comment;
        }

        #endregion Constructors

        public ServerConnection Connection { get; private set; }

        public VariableCollection Variables { get; internal set; }

        /// <summary>
        /// A rename is checked against the owning collection without regard to case, and the
        /// variable itself is skipped, so renaming "Total" to "TOTAL" is allowed while taking
        /// another variable's name throws.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (Variables != null && !Variables.CanAdd(value, this))
                    throw new ArgumentException(string.Format(Resources.Strings.Messages.WrongRenameVariableException, _name, value), "value");

                _name = value;
            }
        }

        public string Comment
        {
            // Never returns null, even when no comment was set or read.
            get { return _comment ?? string.Empty; }
            set { _comment = value; }
        }

        public virtual bool IsArray { get { return false; } }
        public virtual bool AllowNullValue { get { return Type.IsNullable(); } }

        public object Value
        {
            get { return GetValue(); }
            set
            {
                // The old value is captured before SetValue so that event handlers receive it
                // alongside the variable, whose Value already holds the new one.
                var oldValue = GetValue();
                SetValue(value);
                Variables?.RaiseVariableValueChangedEvent(this, oldValue);
            }
        }

        /// <summary>
        /// The base version routes null through SetValue; both subclasses override it with their
        /// own defaults.
        /// </summary>
        public virtual void SetDefaultValue()
        {
            SetValue(null);
        }

        /// <summary>
        /// Throws on null; because OnAdded passes the collection's Connection, adding a variable to
        /// a collection whose Connection is null throws here.
        /// </summary>
        protected internal void SetConnection(ServerConnection connection)
        {
            this.Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        protected abstract Object GetValue();
        protected abstract void SetValue(Object value);

        protected abstract void ReadXml(XmlReader reader);
        protected abstract void WriteXml(XmlWriter writer);

        public abstract Variable Clone();

        /// <summary>
        /// Sets the back-reference first, then takes the collection's connection.
        /// </summary>
        internal void OnAdded(VariableCollection variables)
        {
            Variables = variables;
            SetConnection(variables.Connection);
        }

        /// <summary>
        /// Clears only the back-reference; the variable keeps the connection it was given.
        /// </summary>
        internal void OnRemoved(VariableCollection variables)
        {
            Variables = null;
        }

        /// <summary>
        /// Looks up only the shared map, so a variable type missing from SerializeTypes makes the
        /// indexer throw KeyNotFoundException; VariableCollection.WriteXml instead writes aliases
        /// for such types.
        /// </summary>
        internal static void Serialize(Variable variable, XmlWriter writer)
        {
            writer.WriteStartElement(SerializeTypes[variable.GetType()]);
            variable.Write(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads forward to the first element whose name is in DeserializeTypes, skipping every
        /// other node, and reads only that one variable; it returns null if the input ends first.
        /// </summary>
        internal static Variable Deserialize(XmlReader reader, ServerConnection connection)
        {
            var collection = new VariableCollection()
            {
                Connection = connection,
            };

            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                if (!DeserializeTypes.TryGetValue(reader.Name, out Type type))
                    continue;

                // Needs a public parameterless constructor; the ones in Variable<T> and
                // VariableArray<T> also check SupportedTypes and set defaults.
                var variable = (Variable)Activator.CreateInstance(type);
                // The variable is attached to a throwaway collection so that Read runs with
                // Variables and Connection set, then it is detached; the connection stays on the
                // returned variable.
                variable.OnAdded(collection);
                variable.Read(reader);
                variable.OnRemoved(collection);

                return variable;
            }

            return null;
        }

        /// <summary>
        /// Hash and equality use only the name, so value and type play no part, and the comparison
        /// is case-sensitive, unlike the collection's name lookups.
        /// </summary>
        public override int GetHashCode()
        {
            return _name?.GetHashCode() ?? 0;
        }

        public override bool Equals(object obj)
        {
            return obj is Variable variable && GetHashCode() == variable.GetHashCode();
        }

        public override string ToString()
        {
            return _name;
        }

        #region ISerializable

        protected virtual XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Attributes have to be taken before ReadXml, because the subclass's ReadXml moves past
        /// the start element. The name is assigned directly, without the setter's null and
        /// uniqueness checks.
        /// </summary>
        internal void Read(XmlReader reader)
        {
            _name = reader.GetAttribute("Name");
            _comment = reader.GetAttribute("Comment");

            ReadXml(reader);
        }

        /// <summary>
        /// Must run just after the start element is written and before any content, because XML
        /// attributes cannot follow child content.
        /// </summary>
        internal void Write(XmlWriter writer)
        {
            writer.WriteAttributeString("Name", Name);

            // A blank or whitespace-only comment is not written, so it reads back as null, which
            // Comment reports as empty.
            if (!String.IsNullOrWhiteSpace(_comment))
                writer.WriteAttributeString("Comment", _comment);

            WriteXml(writer);
        }

        #endregion ISerializable

        #region ICloneable

        Object ICloneable.Clone() { return Clone(); }

        #endregion ICloneable

        /// <summary>
        /// For example, int gives "Int32" and "Int32Array", int? gives "Int32Nullable" and
        /// "Int32NullableArray", and string gives "String" and "StringArray". Reference variable
        /// types are named after ParameterType, with "Array" added for array kinds.
        /// </summary>
        private static Dictionary<Type, string> GetSerializeTypes()
        {
            var dictionary = new Dictionary<Type, string>(SupportedTypes.Count + ReferenceVariableManager.ReferenceVariableTypeCollection.Count);

            foreach (Type type in SupportedTypes)
            {
                var name = type.IsNullable() ? $"{(type.GetGenericArguments()[0]).Name}Nullable" : type.Name;
                dictionary[typeof(Variable<>).MakeGenericType(type)] = name;
                dictionary[typeof(VariableArray<>).MakeGenericType(type)] = name + "Array";
            }

            foreach (var referenceVariableType in ReferenceVariableManager.ReferenceVariableTypeCollection)
            {
                var name = referenceVariableType.IsArray ? $"{referenceVariableType.ParameterType.Name}Array" : referenceVariableType.ParameterType.Name;
                dictionary[referenceVariableType.VariableType] = name;
            }

            return dictionary;
        }

        /// <summary>
        /// This is the inverse of GetSerializeTypes. Reference entries are added last, so if a name
        /// matches a scalar one, the reference type wins.
        /// </summary>
        private static Dictionary<String, Type> GetDeserializeTypes()
        {
            var dictionary = new Dictionary<String, Type>(SupportedTypes.Count + ReferenceVariableManager.ReferenceVariableTypeCollection.Count);

            foreach (Type type in SupportedTypes)
            {
                var name = type.IsNullable() ? $"{(type.GetGenericArguments()[0]).Name}Nullable" : type.Name;
                dictionary[name] = typeof(Variable<>).MakeGenericType(type);
                dictionary[name + "Array"] = typeof(VariableArray<>).MakeGenericType(type);
            }

            foreach (var referenceVariableType in ReferenceVariableManager.ReferenceVariableTypeCollection)
            {
                var name = referenceVariableType.IsArray ? $"{referenceVariableType.ParameterType.Name}Array" : referenceVariableType.ParameterType.Name;
                dictionary[name] = referenceVariableType.VariableType;
            }

            return dictionary;
        }
    }

    /// <summary>
    /// Type reports the element type T rather than T[], so the SupportedTypes check and the element
    /// names apply to the element type. IsNull is tracked separately, and the default is an empty
    /// array marked null.
    /// </summary>
    public class VariableArray<T> : Variable
    {
        /// <summary>
        /// One converter per closed type T, used by GetConvertedArray when an item is neither T nor
        /// null.
        /// </summary>
        private static readonly System.ComponentModel.TypeConverter _converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
        private bool _isNull;
        private T[] _value;

        public VariableArray()
        {
            if (!SupportedTypes.Contains(Type))
                throw new NotSupportedException(String.Format(Resources.Strings.Messages.TypeNotSupportedException, Type.FullName));

            SetDefaultValue();
        }

        public VariableArray(VariableArray<T> source)
            : base(source)
        {
            _isNull = source._isNull;
            // The array reference is assigned, not copied, so the clone and the source share the
            // same elements.
            _value = source._value;
        }

        public new T[] Value
        {
            get { return _value; }
            set { base.Value = value; }
        }

        public override bool IsArray { get { return true; } }

        public override Type Type { get { return typeof(T); } }
        public override bool IsNull { get { return _isNull; } }

        /// <summary>
        /// Unlike Variable&lt;T&gt;, this returns the empty array rather than null when IsNull is
        /// true.
        /// </summary>
        protected override Object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// An array of T is stored as it is, an array of another element type or a generic
        /// enumerable is converted, and any other value resets to the default. For example, passing
        /// the single int 5 is neither an array nor generic, so _value stays null and the variable
        /// becomes an empty array with IsNull true.
        /// </summary>
        protected override void SetValue(Object value)
        {
            if (value == null)
            {
                SetDefaultValue();
                return;
            }

            _value = null;
            Type type = value.GetType();

            if (type.IsArray)
            {
                if (type.GetElementType() == Type)
                {
                    // Stored by reference, so later changes to the caller's array show through
                    // Value.
                    _value = (T[])value;
                }
                else
                {
                    _value = GetConvertedArray(value);
                }
            }
            else if (type.IsGenericType)
            {
                Type genericType = type.GetGenericTypeDefinition();

                if (genericType.IsAssignableFrom(typeof(IEnumerable<>)) ||
                    genericType.GetInterfaces().Any(o => o.IsAssignableFrom(typeof(IEnumerable<>))))
                {
                    _value = GetConvertedArray(value);
                }
            }

            // Reached when the input was not a usable array or sequence, or when the conversion
            // returned null.
            if (_value == null)
            {
                SetDefaultValue();
                return;
            }

            _isNull = false;
        }

        protected override void ReadXml(XmlReader reader)
        {
            SetDefaultValue();

            // IsNull comes only from this attribute, so an element without it reads as a non-null
            // array, which is empty when the element has no Item children.
            _isNull = reader.GetAttribute("Null") == true.ToString();
            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
                return;

            var items = new List<String>();

            // Each Item start adds a null slot and the following text fills it, so an empty Item
            // stays null. The loop stops at the first element or end tag not named Item, which is
            // normally the enclosing end tag that ReadEndElement then consumes.
            do
            {
                if (reader.Name != "Item" && (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement))
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                    items.Add(null);
                else if (reader.NodeType == XmlNodeType.Text && items.Count > 0)
                    items[items.Count - 1] = reader.Value;
            }
            while (reader.Read());

            // If conversion throws, the empty array from SetDefaultValue stays.
            try
            {
                _value = GetConvertedArray(items);
            }
            catch
            {
            }

            reader.ReadEndElement();
        }

        protected override void WriteXml(XmlWriter writer)
        {
            if (_isNull)
            {
                writer.WriteAttributeString("Null", true.ToString());
                return;
            }

            // An empty non-null array writes no Item children and reads back as empty with IsNull
            // false.
            foreach (var value in _value)
            {
                writer.WriteStartElement("Item");

                writer.WriteValue(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));

                writer.WriteEndElement();
            }
        }

        public override Variable Clone()
        {
            return new VariableArray<T>(this);
        }

        /// <summary>
        /// Returns null for anything that is not IEnumerable, which SetValue turns into the
        /// default.
        /// </summary>
        public static T[] GetConvertedArray(Object value)
        {
            if (!(value is System.Collections.IEnumerable enumerable))
                return null;

            var isNullable = typeof(T).IsNullable();
            // Applies only when the sequence's first generic argument is string, as with the
            // List<String> built by ReadXml; a string[] has no generic arguments, so it is handled
            // by the converter branches below.
            var isGuidString = typeof(T) == typeof(Guid) && enumerable.GetType().GetGenericArguments().FirstOrDefault() == typeof(String);

            var list = new List<T>();

            foreach (var item in enumerable)
            {
                if (item is T variable)
                {
                    list.Add(variable);
                    continue;
                }

                // Null items are kept as default only for nullable T: for int? the input [null,
                // "1"] gives [null, 1], while for int it gives [1].
                if (item == null)
                {
                    if (isNullable)
                        list.Add(default(T));

                    continue;
                }

                var typedObj = default(T);

                if (isGuidString)
                {
                    typedObj = (T)(Object)new Guid((string)item);
                }
                else if (typeof(T) is IConvertible)
                {
                    typedObj = (T)Convert.ChangeType(item, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (_converter != null && _converter.CanConvertFrom(item.GetType()))
                {
                    typedObj = (T)_converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, item);
                }
                else
                {
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(item.GetType());

                    if (converter?.CanConvertTo(typeof(T)) == true)
                    {
                        typedObj = (T)converter.ConvertTo(null, System.Globalization.CultureInfo.InvariantCulture, item, typeof(T));
                    }
                }

                // If no branch converted the item, typedObj is still default(T); it is dropped
                // when that is null but kept as 0 or false for a non-nullable value type.
                if (typedObj != null)
                    list.Add(typedObj);
            }

            return list.ToArray();
        }

        public override void SetDefaultValue()
        {
            _value = Array.Empty<T>();
            _isNull = true;
        }
    }

    /// <summary>
    /// Owns its variables through their Variables back-reference: Add, Insert and the indexer
    /// refuse a variable that already has an owner or whose name differs only in case from one
    /// already present.
    /// </summary>
    public class VariableCollection : IList<Variable>, IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Once set, this can only be reset to the same connection through the property; ReadXml
        /// assigns it directly from the reader.
        /// </summary>
        private ServerConnection _connection;
        private List<Variable> _variables;
        private bool _autorunValuesDialog;

        public VariableCollection()
        {
            _variables = new List<Variable>();
        }

        public VariableCollection(ServerConnection connection)
        {
            _connection = connection ?? throw new ArgumentNullException(nameof(connection));
            _variables = new List<Variable>();
        }

        /// <summary>
        /// Each variable is cloned and attached to the new collection, and event subscribers are
        /// not carried over.
        /// </summary>
        public VariableCollection(VariableCollection source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            _connection = source._connection;
            _variables = new List<Variable>(source._variables.Count);

            foreach (var variable in source._variables)
            {
                var newVariable = variable.Clone();

                _variables.Add(newVariable);
                newVariable.OnAdded(this);
            }

            FormDescriptionName = source.FormDescriptionName;
            FormDescription = source.FormDescription;
            _autorunValuesDialog = source._autorunValuesDialog;
        }

        public event VariableValueChangedDelegate VariableValueChanged;

        public ServerConnection Connection
        {
            get { return _connection; }
            set
            {
                // The connection may go from null to a value once; assigning the same connection
                // again is allowed, and any other value, null included, then throws.
                if (_connection != null && _connection != value)
                    throw new InvalidOperationException(Resources.Strings.Messages.ServerConnectionChangeDeniedError);

                _connection = value;
            }
        }

        /// <summary>
        /// Names match without regard to case, using the current culture, and the first match is
        /// returned.
        /// </summary>
        public Variable Find(String variableName)
        {
            return _variables.FirstOrDefault(var => string.Compare(var.Name, variableName, true) == 0);
        }

        public bool Contains(String variableName)
        {
            return _variables.Any(@var => string.Compare(@var.Name, variableName, true) == 0);
        }

        public bool CanAdd(String variableName)
        {
            return CanAdd(variableName, null);
        }

        /// <summary>
        /// skip is the variable being renamed, so it does not clash with its own current name.
        /// </summary>
        internal bool CanAdd(String variableName, Variable skip)
        {
            return !_variables.Any(@var => !ReferenceEquals(@var, skip) && string.Compare(@var.Name, variableName, true) == 0);
        }

        public bool CanAdd(Variable variable)
        {
            return CanAdd(variable, false);
        }

        internal void RaiseVariableValueChangedEvent(Variable variable, object oldValue)
        {
            VariableValueChanged?.Invoke(variable, oldValue);
        }

        /// <summary>
        /// The checks run in order (null, owned elsewhere, name taken), and the first failure
        /// either throws or returns false.
        /// </summary>
        private bool CanAdd(Variable variable, Boolean throwOnError)
        {
            if (variable == null)
            {
                if (throwOnError)
                    throw new ArgumentNullException(nameof(variable));

                return false;
            }

            if (variable.Variables != null)
            {
                if (throwOnError)
                    throw new ArgumentException(Resources.Strings.Messages.WrongAddVariableToCollectionException, nameof(variable));

                return false;
            }

            if (!CanAdd(variable.Name))
            {
                if (throwOnError)
                    throw new ArgumentException(String.Format(Resources.Strings.Messages.VariableAlreadyInTheCollectionException, variable.Name), nameof(variable));

                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return String.Join(", ", _variables);
        }

        #region ISerializable

        public string FormDescriptionName { get; set; }

        public string FormDescription { get; set; }

        /// <summary>
        /// Need to autorun form to let User type to values of form-variables
        /// </summary>
        public bool AutorunValuesDialog
        {
            // Reports false for an empty collection whatever the stored flag; WriteXml writes the
            // flag only inside the Variables element, which exists only when there are variables.
            get
            {
                if (_variables.Count == 0)
                    return false;

                return _autorunValuesDialog;
            }
            set => _autorunValuesDialog = value;
        }

        #endregion ISerializable

        #region IList<Variable>

        /// <summary>
        /// Returns -1 early for a variable owned by another collection or by none.
        /// </summary>
        public Int32 IndexOf(Variable item)
        {
            if (item == null || item.Variables != this)
                return -1;

            return _variables.IndexOf(item);
        }

        public void Insert(Int32 index, Variable item)
        {
            // Validation throws before the list changes, so a rejected insert leaves the
            // collection untouched.
            CanAdd(item, true);

            _variables.Insert(index, item);
            item.OnAdded(this);
        }

        public void RemoveAt(Int32 index)
        {
            var removedVariable = _variables[index];

            _variables.RemoveAt(index);
            removedVariable.OnRemoved(this);
        }

        public Variable this[Int32 index]
        {
            get { return _variables[index]; }
            // Assigning a variable that is already in this collection, even to its own slot,
            // throws because CanAdd rejects any variable with an owner. Replacing "A" with a new
            // variable named "a" also throws, because the name check still sees the old entry.
            set
            {
                CanAdd(value, true);

                _variables[index].OnRemoved(this);
                _variables[index] = value;

                value.OnAdded(this);
            }
        }

        #endregion IList<Variable>

        #region ICollection<Variable>

        public void Add(Variable item)
        {
            CanAdd(item, true);
            _variables.Add(item);
            item.OnAdded(this);
        }

        /// <summary>
        /// The list is swapped for a new one before the variables are detached, so the collection
        /// is already empty when each OnRemoved runs.
        /// </summary>
        public void Clear()
        {
            var variables = _variables;
            _variables = new List<Variable>();

            foreach (var variable in variables)
                variable.OnRemoved(this);
        }

        /// <summary>
        /// Tests ownership through the back-reference instead of searching the list.
        /// </summary>
        public Boolean Contains(Variable item)
        {
            return item != null && item.Variables == this;
        }

        public void CopyTo(Variable[] array, Int32 arrayIndex)
        {
            _variables.CopyTo(array, arrayIndex);
        }

        public Int32 Count { get { return _variables.Count; } }
        Boolean ICollection<Variable>.IsReadOnly { get { return false; } }

        public Boolean Remove(Variable item)
        {
            if (item != null && item.Variables == this && _variables.Remove(item))
            {
                item.OnRemoved(this);
                return true;
            }

            return false;
        }

        #endregion ICollection<Variable>

        #region IEnumerable<Variable>

        public IEnumerator<Variable> GetEnumerator()
        {
            return _variables.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion IEnumerable<Variable>

        #region ISerializable

        /// <summary>
        /// Serializes the <see cref="VariableCollection"/> to a string containing XML
        /// </summary>
        public string Serialize()
        {
            return XmlSerializerManager.Serialize(this, _connection, true, true);
        }

        /// <summary>
        /// Deserializes <see cref="VariableCollection"/> from xml-string serialized using <see cref="VariableCollection.Serialize"/>
        /// </summary>
        public static VariableCollection Deserialize(string xml, ServerConnection connection)
        {
            return XmlSerializerManager.Deserialize<VariableCollection>(xml, connection, true);
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the optional External aliases, then Variables, then Form, and finally the root end
        /// tag. An empty root element returns early, before the existing variables and form fields
        /// are cleared.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            _connection = XmlExtensions.GetConnection(reader);
            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
                return;

            #region External

            // Aliases from External are added to a copy, so lookups in this document can use them
            // while the shared map stays unchanged.
            var dictionary = new Dictionary<String, Type>(Variable.DeserializeTypes);

            if (reader.Name == "External")
            {
                isEmpty = reader.IsEmptyElement;
                reader.ReadStartElement();

                if (!isEmpty)
                {
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Each child element's name is an alias and its Type attribute is an
                        // assembly-qualified name. When the type resolves, the name of its first
                        // generic argument is looked up in the map; otherwise a concrete Variable
                        // subclass is used directly.
                        var exTypeName = reader.GetAttribute("Type");
                        var type = Type.GetType(exTypeName, throwOnError: false);

                        if (type != null)
                        {
                            var name = CreateName(type.GetGenericArguments().FirstOrDefault());

                            if (dictionary.TryGetValue(name, out Type localVariableType))
                                dictionary[reader.Name] = localVariableType;
                            else if (typeof(Variable).IsAssignableFrom(type) && !type.IsAbstract)
                                dictionary[reader.Name] = type;
                        }
                        else if (!string.IsNullOrEmpty(exTypeName))
                        {
                            // For a name that does not resolve, the part from the last occurrence
                            // of this namespace prefix up to the next comma is taken; for instance
                            // "Outer`1[[SelroLia.DOCs.Model.A.B, Lib]], Lib" gives
                            // "SelroLia.DOCs.Model.A.B", and that type's simple name is looked up.
                            var projectNameParameter = "SelroLia.DOCs.Model.";
                            int startIndex = exTypeName.LastIndexOf(projectNameParameter);
                            if (startIndex > 0)
                            {
                                int commaIndex = exTypeName.IndexOf(',', startIndex);
                                if (commaIndex > 0)
                                {
                                    var restTypeName = exTypeName.Substring(startIndex, commaIndex - startIndex);

                                    // Names of the Users.User type are changed to
                                    // UserReferenceObject before resolving again.
                                    if (restTypeName.Contains("SelroLia.DOCs.Model.References.Users.User"))
                                        restTypeName = restTypeName.Replace("SelroLia.DOCs.Model.References.Users.User", "SelroLia.DOCs.Model.References.Users.UserReferenceObject");

                                    type = Type.GetType(restTypeName, false);

                                    var name = CreateName(type);

                                    if (dictionary.TryGetValue(name, out var localVariableType))
                                        dictionary[reader.Name] = localVariableType;
                                }
                            }
                        }

                        // Each alias element is expected to be empty, as WriteXml writes it;
                        // ReadStartElement then moves to the next sibling or to the External end
                        // tag.
                        reader.ReadStartElement();
                    }

                    reader.ReadEndElement();
                }
            }

            #endregion External

            _variables.Clear();

            #region Variables

            if (reader.Name == "Variables")
            {
                // Read only from the Variables element, so the flag stays as it was when a
                // document has no Variables element.
                _autorunValuesDialog = reader.GetAttribute("AutorunValuesDialog") == true.ToString();
                isEmpty = reader.IsEmptyElement;

                reader.ReadStartElement();

                if (!isEmpty)
                {
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Each variable is added and attached before Read, so Read runs with
                        // Variables and Connection set. These additions skip CanAdd, so duplicate
                        // names in the XML are kept.
                        if (dictionary.TryGetValue(reader.Name, out Type type))
                        {
                            var variable = (Variable)Activator.CreateInstance(type);

                            _variables.Add(variable);
                            variable.OnAdded(this);

                            variable.Read(reader);
                        }
                        else
                        {
                            // Elements with no known type or alias are skipped together with their
                            // content.
                            reader.Skip();
                        }
                    }

                    reader.ReadEndElement();
                }
            }

            #endregion Variables

            // Cleared first, so a document without a Form element does not keep form data from an
            // earlier read.
            FormDescriptionName = null;
            FormDescription = null;

            // An empty Form element keeps FormDescription null; otherwise the inner markup is kept
            // as a string, which WriteXml parses back into elements.
            if (reader.Name == "Form")
            {
                FormDescriptionName = reader.GetAttribute("Name");

                if (reader.IsEmptyElement)
                    reader.ReadStartElement();
                else
                    FormDescription = reader.ReadInnerXml();
            }

            // Consumes the root end tag, so nothing but whitespace may follow the Form element.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            #region External

            // Types not in the map get aliases ExVar1, ExVar2, and so on, written in an External
            // section before the variables. These aliases are added to a copy of the shared map,
            // so every write declares its own External entries.
            var dictionary = new Dictionary<Type, string>(Variable.SerializeTypes);

            // i counts the aliases written so far: External is opened before the first one and
            // closed only if at least one was written.
            int i = 0;
            foreach (var variable in _variables)
            {
                var type = variable.GetType();

                if (!dictionary.ContainsKey(type))
                {
                    if (i == 0)
                        writer.WriteStartElement("External");

                    var name = "ExVar" + (++i);
                    dictionary.Add(type, name);

                    writer.WriteStartElement(name);
                    writer.WriteAttributeString("Type", type.AssemblyQualifiedName);
                    writer.WriteEndElement();
                }
            }

            if (i > 0)
                writer.WriteEndElement();

            #endregion External

            #region Variables

            if (_variables.Count > 0)
            {
                writer.WriteStartElement("Variables");

                if (_autorunValuesDialog)
                {
                    writer.WriteAttributeString("AutorunValuesDialog", true.ToString());
                }

                foreach (var variable in _variables)
                {
                    // Every type is found here, because unmapped ones were added to the copy
                    // above.
                    writer.WriteStartElement(dictionary[variable.GetType()]);
                    variable.Write(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            #endregion Variables

            // Form is written only when there is a description, so a name alone is not written.
            if (!String.IsNullOrEmpty(FormDescription))
            {
                writer.WriteStartElement("Form");

                if (!String.IsNullOrWhiteSpace(FormDescriptionName))
                    writer.WriteAttributeString("Name", FormDescriptionName);

                // Well-formed markup is written as an element; text that fails to parse is written
                // as escaped character data instead.
                try
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(FormDescription);
                    doc.DocumentElement.WriteTo(writer);
                }
                catch (XmlException)
                {
                    writer.WriteString(FormDescription);
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Arrays give the element type's name plus "Array", for example Int32[] gives
        /// "Int32Array"; a null type gives an empty string.
        /// </summary>
        private static string CreateName(Type type)
        {
            if (type == null)
                return string.Empty;

            if (type.IsArray)
                return type.GetElementType().Name + "Array";

            return type.Name;
        }

        #endregion ISerializable

        #region ICloneable

        /// <summary>
        /// Creates a deep copy of the current instance.
        /// </summary>
        /// <returns>
        /// An object that is a copy of the current instance.
        /// </returns>
        public VariableCollection Clone()
        {
            return CloneCore();
        }

        /// <summary>
        /// Method for cloning <see cref="VariableCollection"/> instance.
        /// </summary>
        /// <remarks>
        /// For successors: make sure to return an instance of the right type.
        /// </remarks>
        protected virtual VariableCollection CloneCore()
        {
            return new VariableCollection(this);
        }

        Object ICloneable.Clone() { return CloneCore(); }

        #endregion ICloneable
    }
}
