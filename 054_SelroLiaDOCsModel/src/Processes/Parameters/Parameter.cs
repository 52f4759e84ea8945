/*
 * Models the values assigned to a process parameter, how they are stored, and how they are
 * resolved at run time. ParameterValue is the abstract base for four kinds of value, built by
 * exact type from a factory table. ParameterValueCollection holds the values of one parameter,
 * tracks changes, and reads and writes them as XML in a new or an old schema. To resolve them
 * against a reference object, it builds a ProcessParameterDescriptor from ParametersProvider's
 * parameter info and passes it to each value. ParameterVariableValue looks up a process variable
 * and converts it through TryConvertFrom, which asks the parameter's ParameterTypeConverter for a
 * TypeConverter. The remaining types describe parameters and map value and variable kinds to
 * display texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Images;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Parameters
{
    [Serializable]
    public abstract class ParameterValue
    {
        /// <summary>
        /// In the new XML schema each value is an element with one of these names (type names
        /// without namespace). The collection's ReadXml keeps reading siblings while the current
        /// element name is in this list.
        /// </summary>
        internal static readonly string[] TypeNames = new[]
        {
            typeof(ParameterExpressionValue).Name,
            typeof(ParameterReferencePathValue).Name,
            typeof(ParameterSetValue).Name,
            typeof(ParameterVariableValue).Name
        };

        /// <summary>
        /// Keyed by exact runtime type, so Create works only for these four types, not for
        /// subclasses.
        /// </summary>
        private static readonly Dictionary<Type, Func<ParameterValue>> _creators = new()
        {
            { typeof(ParameterExpressionValue), () => new ParameterExpressionValue() },
            { typeof(ParameterReferencePathValue), () => new ParameterReferencePathValue() },
            { typeof(ParameterSetValue), () => new ParameterSetValue() },
            { typeof(ParameterVariableValue), () => new ParameterVariableValue() },
        };

        /// <summary>
        /// Produces the value in the form the parameter needs. The descriptor supplies the target
        /// object and the parameter info.
        /// </summary>
        internal abstract object GetValue(EventContext cotntext, ProcessParameterDescriptor descriptor);
        internal abstract bool IsValid(EventContext context);
        internal abstract ParameterValue Copy();
        public abstract string GetPresentationString();
        internal abstract void WriteXml(XmlWriter writer);
        internal abstract void ReadXml(XmlReader reader);

        /// <summary>
        /// Any type that is not a key throws KeyNotFoundException. ReadXml catches this and skips
        /// the element.
        /// </summary>
        internal static ParameterValue Create(Type type)
        {
            return _creators[type]();
        }
    }

    [Serializable]
    public sealed class ParameterValueCollection : ICollection<ParameterValue>, IXmlSerializable
    {
        /// <summary>
        /// Attribute and element names used in stored XML. Reading existing data depends on them
        /// staying the same.
        /// </summary>
        private const string _parameterString = "Parameter";
        private const string _supportManyValuesString = "SupportManyValues";
        private const string _presentationNameString = "PresentationName";
        private const string _parameterValueString = "ParameterValue";
        private bool _isChanged;
        private List<ParameterValue> _values;

        /// <summary>
        /// Leaves Connection null, and Connection is get-only, so a collection built this way
        /// passes null to the deserializer in the old-schema branch of ReadXml.
        /// </summary>
        internal ParameterValueCollection()
        {
        }

        internal ParameterValueCollection(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Copies the guid, the many-values flag and the display name from the parameter info;
        /// these attributes identify the parameter when the collection is resolved and serialized.
        /// </summary>
        internal ParameterValueCollection(ServerConnection connection, ProcessParameterInfo parameter)
            : this(connection)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            Parameter = parameter.Guid;
            SupportManyValues = parameter.SupportManyValues;
            PresentationName = parameter.Name;
        }

        /// <summary>
        /// Deep copy: each value is cloned with Copy. The Add calls set the change flag, so it is
        /// reset at the end and the copy starts unchanged.
        /// </summary>
        internal ParameterValueCollection(ParameterValueCollection source)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            Connection = source.Connection;
            Parameter = source.Parameter;
            SupportManyValues = source.SupportManyValues;
            PresentationName = source.PresentationName;

            foreach (ParameterValue value in source)
            {
                Add(value.Copy());
            }

            _isChanged = false;
        }

        [XmlIgnore]
        public ServerConnection Connection { get; }
        [XmlAttribute]
        public Guid Parameter { get; internal set; }
        [XmlAttribute]
        public bool SupportManyValues { get; internal set; }
        [XmlAttribute]
        public string PresentationName { get; internal set; }
        /// <summary>
        /// Created on first access. HaveData reads _values directly, so checking it does not
        /// allocate the list.
        /// </summary>
        private List<ParameterValue> Values => _values ??= new List<ParameterValue>();

        /// <summary>
        /// The setter works one way: once the flag is true, later assignments are ignored, so
        /// removals or replacements cannot turn it off. Only SetChanged or direct field writes
        /// reset it.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged;
            private set
            {
                if (_isChanged)
                    return;
                _isChanged = value;
            }
        }

        public int Count => Values.Count;
        /// <summary>
        /// Looks at the backing field instead of Values, so a collection that was never filled or
        /// was just cleared reports no data.
        /// </summary>
        internal bool HaveData => !_values.IsNullOrEmpty();
        public bool IsReadOnly => ((ICollection<ParameterValue>)Values).IsReadOnly;

        /// <summary>
        /// Bypasses the one-way setter and is the way to clear the flag from inside the assembly.
        /// </summary>
        internal void SetChanged(bool value)
        {
            _isChanged = value;
        }

        public void Add(ParameterValue parameterValue)
        {
            if (parameterValue == null)
            {
                throw new ArgumentNullException(nameof(parameterValue));
            }

            Values.Add(parameterValue);
            IsChanged = true;
        }

        /// <summary>
        /// Uses List.IndexOf. When oldValue is not in the list, newValue is appended; null oldValue
        /// always appends, because Add and Replace never store null.
        /// </summary>
        public void Replace(ParameterValue oldValue, ParameterValue newValue)
        {
            if (newValue == null)
                throw new ArgumentNullException(nameof(newValue));

            int index = Values.IndexOf(oldValue);
            if (index > -1)
                Values[index] = newValue;
            else
                Values.Add(newValue);
            IsChanged = true;
        }

        public void Clear()
        {
            Values.Clear();
            // Dropping the list makes HaveData false, and the next access allocates a fresh list.
            _values = null;
            IsChanged = true;
        }

        public bool Contains(ParameterValue item)
        {
            return item != null && Values.Contains(item);
        }

        public void CopyTo(ParameterValue[] array, int arrayIndex)
        {
            Values.CopyTo(array, arrayIndex);
        }

        public bool Remove(ParameterValue item)
        {
            bool result = Values.Remove(item);
            if (result)
            {
                IsChanged = true;
            }
            return result;
        }

        public IEnumerator<ParameterValue> GetEnumerator()
        {
            return Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// SupportManyValues and PresentationName are read only when the Parameter attribute is a
        /// non-empty Guid. On an empty element the method returns at once and keeps the current
        /// values.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            Parameter = reader.GetGuidAttribute(_parameterString);
            if (Parameter != Guid.Empty)
            {
                SupportManyValues = reader.GetBoolAttribute(_supportManyValuesString, false);
                PresentationName = reader.GetAttribute(_presentationNameString);
            }

            if (reader.IsEmptyElement) return;

            List<ParameterValue> newValues = new List<ParameterValue>();

            // New schema: one child element per value, named after its type, with the value
            // reading its own attributes. Old schema: each value sits in a ParameterValue element
            // whose text is serialized ExtendedData.
            if (reader.IsNewSchema())
            {
                // Moves from the collection element onto its first child.
                reader.Read();

                do
                {
                    ParameterValue value = null;

                    try
                    {
                        string elementName = reader.Name;
                        // Element names with no registered type are skipped. Because this is a
                        // do-while, continue jumps to the loop test, and the finally block has
                        // already advanced the reader.
                        var type = XmlSerializerManager.GetType(elementName);
                        if (type == null)
                            continue;

                        value = ParameterValue.Create(type);
                        value.ReadXml(reader);

                        if (value == null)
                            continue;
                    }
                    catch
                    {
                        continue;
                    }
                    finally
                    {
                        // Runs on success, skip and exception alike. It consumes the whole current
                        // element, so the loop test sees the next sibling and a bad element never
                        // stops the read.
                        reader.ReadOuterXml();
                    }
                    newValues.Add(value);
                } while (ParameterValue.TypeNames.Contains(reader.Name));
            }
            else
            {
                // Old schema: moves to the first ParameterValue element that follows. When there
                // is none, it returns with the current values kept.
                if (!reader.ReadToFollowing(_parameterValueString))
                {
                    return;
                }

                do
                {
                    if (!reader.IsEmptyElement)
                    {
                        ParameterValue value = null;

                        try
                        {
                            // ReadString returns the element text, which is serialized
                            // ExtendedData. DataType names the value's CLR type and is resolved
                            // case-insensitively without throwing; Data holds the serialized
                            // value.
                            ExtendedData data = XmlSerializerManager.Deserialize<ExtendedData>(reader.ReadString(), Connection, true);
                            if (data == null)
                                continue;

                            Type valueType = System.Type.GetType(data.DataType, false, true);
                            if (valueType == null)
                                continue;

                            value = XmlSerializerManager.Deserialize(data.Data, valueType, Connection, true) as ParameterValue;
                            if (value == null)
                                continue;
                        }
                        catch
                        {
                            continue;
                        }
                        finally
                        {
                            // The name check ensures ReadEndElement consumes only this wrapper's
                            // end tag, so the loop test then sees the next sibling.
                            if (reader.Name == _parameterValueString)
                            {
                                reader.ReadEndElement();
                            }
                        }

                        newValues.Add(value);
                    }
                } while (reader.Name == _parameterValueString);
            }

            // Consumes the collection's own end tag. The values are replaced as a whole only after
            // every child has been read.
            reader.ReadEndElement();
            _values = newValues.ToList();
        }

        /// <summary>
        /// The three attributes are written in every case; child elements follow the schema chosen
        /// by the writer and mirror what ReadXml expects.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            writer.WriteAttribute(_parameterString, Parameter);
            writer.WriteAttribute(_supportManyValuesString, SupportManyValues);
            writer.WriteAttribute(_presentationNameString, PresentationName);

            // With no values the element stays empty, which ReadXml handles through its
            // IsEmptyElement check.
            if (!HaveData) return;

            var isNewSchema = writer.IsNewSchema();

            foreach (ParameterValue value in Values)
            {
                var type = value.GetType();

                if (isNewSchema)
                {
                    writer.WriteStartElement(type.Name);
                    value.WriteXml(writer);
                    writer.WriteEndElement();
                }
                else
                {
                    writer.WriteStartElement(_parameterValueString);

                    ExtendedData data = new ExtendedData
                    {
                        Data = XmlSerializerManager.Serialize(value, type, Connection, true, true),
                        DataType = type.GetTypeName()
                    };

                    writer.WriteString(XmlSerializerManager.Serialize(data, Connection, true, true));
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Explicit interface members forward to the public ones, so the change flag is updated
        /// however the collection is used.
        /// </summary>
        void ICollection<ParameterValue>.Add(ParameterValue item)
        {
            Add(item);
        }

        void ICollection<ParameterValue>.Clear()
        {
            Clear();
        }

        bool ICollection<ParameterValue>.Contains(ParameterValue item)
        {
            return Contains(item);
        }

        void ICollection<ParameterValue>.CopyTo(ParameterValue[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        int ICollection<ParameterValue>.Count => Count;
        bool ICollection<ParameterValue>.IsReadOnly => IsReadOnly;

        bool ICollection<ParameterValue>.Remove(ParameterValue item)
        {
            return Remove(item);
        }

        IEnumerator<ParameterValue> IEnumerable<ParameterValue>.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Finds parameter info for the object and Parameter guid whose many-values flag matches
        /// this collection's; if none matches, it throws InvalidOperationException. A single-valued
        /// parameter resolves only the first value, and First throws on an empty collection.
        /// </summary>
        internal object GetValue(EventContext context, ReferenceObject ro)
        {
            ProcessParameterInfo info = ParametersProvider.GetParameter(ro, Parameter)
                .FirstOrDefault(p => p.SupportManyValues == SupportManyValues)
                ?? throw new InvalidOperationException(_parameterString);
            ProcessParameterDescriptor descriptor = new ProcessParameterDescriptor(ro, info);

            if (!SupportManyValues)
            {
                return this.First().GetValue(context, descriptor);
            }

            List<object> list = new List<object>();

            foreach (var value in this)
            {
                // Each value's enumerable result is flattened into one list, and results that are
                // not IEnumerable are dropped.
                if (value.GetValue(context, descriptor) is IEnumerable enums)
                    list.AddRange(enums.OfType<object>());
            }

            // Merges objects already linked through storage for this parameter. For example,
            // values giving [A, B] and linked objects [B, C] produce [A, B, C], with the first
            // sequence's order kept.
            if (ro.TryGetStorageLinkedObjects(Parameter, out var objects))
            {
                list = list.Union(objects).Distinct().ToList();
            }

            return list;
        }
    }

    [Serializable]
    public sealed class ParameterVariableValue : ParameterValue
    {
        private const string _variableNameString = "VariableName";

        public ParameterVariableValue()
        {
        }

        public ParameterVariableValue(ParameterVariableValue source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            VariableName = source.VariableName;
        }

        [XmlAttribute]
        public string VariableName { get; set; }

        /// <summary>
        /// Returns null when no variable is found. It tries the parameter's type converter first;
        /// if that declines (no converter, null value, or a rejected source type), it falls back to
        /// converting the variable to the parameter's declared Type.
        /// </summary>
        internal override object GetValue(EventContext context, ProcessParameterDescriptor descriptor)
        {
            ProcessVariable variable = FindVariable(context);
            if (variable == null)
                return null;

            var value = variable.Value;
            if (!descriptor.TryConvertFrom(context, value, out var result))
            {
                result = variable.ConvertTo(value, descriptor.Info.Type);
            }
            return result;
        }

        internal override bool IsValid(EventContext context)
        {
            return FindVariable(context) != null;
        }

        /// <summary>
        /// Lookup order: a workflow-creation context searches its own variables. Otherwise the
        /// context needs business-process data. At process start only the user variables are
        /// searched; later, the main related collection is searched first, then the parent
        /// variables.
        /// </summary>
        private ProcessVariable FindVariable(MacroContext context)
        {
            if (context is CreateWorkflowContext createWorkflowContext)
            {
                return createWorkflowContext.FindVariable(VariableName);
            }

            // Contexts that are not event contexts, or that carry other data, find no variable.
            if ((context as EventContext)?.Data is not BusinessProcessContextData businessProcessData)
            {
                return null;
            }

            ProcessVariableCollection processVariables = businessProcessData.UserVariables;
            if (businessProcessData is BaseStartingBusinessProcessContextData)
            {
                return processVariables.Find(VariableName);
            }

            ProcessVariableCollection mainVariables = processVariables.GetMainRelatedCollection();
            ProcessVariable variable = mainVariables.Find(VariableName);
            if (variable != null)
            {
                return variable;
            }

            ProcessVariableCollection parentVariables = processVariables.GetParentVariables(mainVariables);
            // Null parent variables also give null.
            return parentVariables?.Find(VariableName);
        }

        internal override ParameterValue Copy()
        {
            return new ParameterVariableValue(this);
        }

        public override string GetPresentationString()
        {
            // A variable named Total shows as the localized variable prefix followed by "Total" in
            // double quotes.
            return Texts.Variable + "\"" + VariableName + "\"";
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStringAttribute(_variableNameString, VariableName);
        }

        internal override void ReadXml(XmlReader reader)
        {
            // A missing attribute gives a null name, which FindVariable then searches for.
            VariableName = reader.GetAttribute(_variableNameString);
        }

        public override string ToString()
        {
            return VariableName;
        }
    }

    /// <summary>
    /// Pairs the target object with the parameter info; both are required.
    /// </summary>
    internal class ProcessParameterDescriptor
    {
        internal ProcessParameterDescriptor(ReferenceObject ro, ProcessParameterInfo info)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            if (ro == null)
                throw new ArgumentNullException(nameof(ro));

            Object = ro;
            Info = info;
        }

        internal ReferenceObject Object { get; set; }
        internal ProcessParameterInfo Info { get; }
    }

    internal static class ProcessParameterInfoExtension
    {
        /// <summary>
        /// Returns false, with a null result, when the value is null, no converter is registered
        /// for the info, it yields no TypeConverter, or CanConvertFrom rejects the value's type.
        /// Once CanConvertFrom accepts, it returns true even if ConvertFrom gives null, so the
        /// caller's fallback is skipped.
        /// </summary>
        internal static bool TryConvertFrom(this ProcessParameterDescriptor descriptor, MacroContext context, object value, out object result)
        {
            result = null;

            if (value == null)
                return false;

            var converter = ParametersProvider.GetConverter(descriptor.Info);
            if (converter == null)
                return false;

            var typeConvertor = converter.GetConverter(context, descriptor);
            if (typeConvertor == null)
                return false;

            if (typeConvertor == null)
                return false;

            // Converters get a descriptor context built from the macro context's connection and
            // use InvariantCulture.
            var typeDescriptorContext = new ProcessTypeDescriptorContext(context.Connection);
            if (!typeConvertor.CanConvertFrom(typeDescriptorContext, value.GetType()))
                return false;

            result = typeConvertor.ConvertFrom(typeDescriptorContext, System.Globalization.CultureInfo.InvariantCulture, value);
            return true;
        }
    }

    public sealed class ProcessParameterInfo
    {
        internal ProcessParameterInfo(Guid guid, string name, string groupName, bool allowManyValues, Type type, bool toOneValue = false)
        {
            Guid = guid;
            Name = name;
            GroupName = groupName;
            SupportManyValues = allowManyValues;
            Type = type;
            ToOneValue = toOneValue;
        }

        private ProcessParameterInfo(ProcessParameterInfo source)
            : this(source.Guid, source.Name, source.GroupName, source.SupportManyValues, source.Type, source.ToOneValue)
        {
        }

        public Guid Guid { get; }
        public string Name { get; }
        public string GroupName { get; internal set; }
        public bool ToOneValue { get; }
        public bool SupportManyValues { get; }
        public Type Type { get; internal set; }
        public bool AllowSetValue { get; internal set; }

        /// <summary>
        /// Multiplication binds tighter than XOR, so this is Guid ^ (Name·397) ^
        /// (GroupName·397·397), with unchecked wrap-around. A null Name or GroupName throws
        /// NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return Guid.GetHashCode() ^ Name.GetHashCode() * 397 ^ GroupName.GetHashCode() * 397 * 397;
        }

        public override bool Equals(object obj)
        {
            // Equality compares hash codes only, so Type, SupportManyValues, ToOneValue and
            // AllowSetValue play no part.
            return obj is ProcessParameterInfo b && GetHashCode() == b.GetHashCode();
        }

        public override string ToString()
        {
            return Name + " (" + GroupName + ")";
        }

        /// <summary>
        /// Copies only the values passed through the constructor; AllowSetValue is not one of them,
        /// so the clone has it false.
        /// </summary>
        internal ProcessParameterInfo Clone()
        {
            return new ProcessParameterInfo(this);
        }
    }

    public sealed class ValueData
    {
        /// <summary>
        /// Shared instance of kind Value with no value or parameter.
        /// </summary>
        public static ValueData Default { get; } = new(ValueTypes.Value);

        private ValueData(ValueTypes type)
        {
            Type = type;
        }

        internal ValueData(ValueTypes type, ParameterValue value, ProcessParameterInfo parameter)
        {
            Type = type;
            Value = value;
            Parameter = parameter;
        }

        public ValueTypes Type { get; }
        public ParameterValue Value { get; }
        public ProcessParameterInfo Parameter { get; }

        public override string ToString()
        {
            return Type.EnumToString();
        }
    }

    public static class ValueTypesExtensions
    {
        /// <summary>
        /// Maps each supported kind to a localized display text. Any other kind throws
        /// NotSupportedException carrying the enum name.
        /// </summary>
        public static string GetName(this ValueTypes valueType)
        {
            switch (valueType)
            {
                case ValueTypes.Value:
                    return Texts.ValueText;
                case ValueTypes.Variable:
                    return Processes.Resources.Strings.Texts.VariableSelectText;
                case ValueTypes.Formula:
                    return Processes.Resources.Strings.Texts.FormulaSelectText;
                case ValueTypes.ObjectParameter:
                    return Texts.ObjectParameterText;
                case ValueTypes.SetOfRoles:
                    return Processes.Resources.Strings.Texts.SetOfRolesText;
                default:
                    throw new NotSupportedException(valueType.EnumToString());
            }
        }
    }

    public static class VariableTypesExtensions
    {
        /// <summary>
        /// Same mapping for variable kinds; kinds not listed throw NotSupportedException.
        /// </summary>
        public static string GetName(this VariableTypes variableTypes)
        {
            switch (variableTypes)
            {
                case VariableTypes.ConnectedProperty:
                    return Processes.Resources.Strings.Texts.ActionParameterText;
                case VariableTypes.Constant:
                    return Texts.ConstantText;
                case VariableTypes.Formula:
                    return Texts.Formula;
                case VariableTypes.ObjectParameter:
                    return Texts.ObjectParameterText;
                default:
                    throw new NotSupportedException(variableTypes.EnumToString());
            }
        }
    }
}
