/*
 * Wraps a stored configuration variable and turns its string parameters into objects on demand.
 * The variable definition is deserialized from Data. The default and possible values are built by
 * passing this object to VariableValueSerializeManager. Each result is cached in a private field
 * after its first read. VariableName, IsArray and the other simple properties all read through
 * Variable, so they throw the same SerializationException when Data cannot be turned into a
 * variable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators.Criterias.PossibleValues;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationVariable : SpecialReferenceObject<ConfigurationVariablesReference>
    {
        /// <summary>
        /// Cached once read; nothing in this class resets it, so later changes to Data do not
        /// change the returned variable.
        /// </summary>
        private Variable _variable;

        public Variable Variable
        {
            get
            {
                if (_variable == null)
                    _variable = VariableValueSerializeManager.DeserializeVariableData(this.Data.Value, Reference.Connection);
                return _variable ?? throw new SerializationException(nameof(Variable));
            }
        }
        public string VariableName { get => Variable.Name; }
        /// <summary>
        /// Resolves by full name without an assembly, so Type.GetType finds the type only in the
        /// calling assembly or the core library and otherwise returns null.
        /// </summary>
        public Type VariableType { get => Type.GetType(Variable.Type.FullName); }
        public bool IsArray { get => Variable.IsArray; }
        public bool AllowNullValue { get => Variable.AllowNullValue; }
        public bool IsNull { get => Variable.IsNull; }
        /// <summary>
        /// Guid.Empty for any variable that is not a ReferenceVariable.
        /// </summary>
        public Guid ReferenceGuid { get => Variable is ReferenceVariable variable ? variable.ReferenceGuid : Guid.Empty; }

        private object _defaultObjectValue;
        public object DefaultObjectValue
        {
            get
            {
                // Null doubles as the not-loaded mark, so a default that deserializes to null is
                // read again on every get.
                if (_defaultObjectValue == null)
                    _defaultObjectValue = VariableValueSerializeManager.DeserializeDefaultValue(this);
                return _defaultObjectValue;
            }

            set
            {
                // Writes the serialized text to the DefaultValue parameter before caching; setting
                // null caches nothing, so the next get deserializes the stored text again.
                this.DefaultValue.Value = VariableValueSerializeManager.Serialize(this, value);
                _defaultObjectValue = value;
            }
        }

        private IEnumerable<object> _possibleObjectValues;
        public IEnumerable<object> PossibleObjectValues
        {
            get
            {
                if (_possibleObjectValues == null)
                    _possibleObjectValues = VariableValueSerializeManager.DeserializePossibleValues(this);
                return _possibleObjectValues;
            }
        }

        public class FieldKeys
        {
            public static readonly Guid Alias = new Guid("7d36843e-8514-444d-bc75-c07eb8ad24a7");
            public static readonly Guid DefaultValue = new Guid("38e1887c-df0b-4675-ba49-11d1f46a8f15");
            public static readonly Guid Data = new Guid("4c3a73ea-81f0-4154-8999-08b8b28f6150");
            public static readonly Guid PossibleVariableValues = new Guid("590246b8-71bf-4a7d-8cd2-e3d005e8e38a");
        }
        internal ConfigurationVariable(ConfigurationVariablesReference reference) : base(reference)
        {
        }

        public new ConfigurationVariableType Class
        {
            get { return (ConfigurationVariableType)base.Class; }
        }

        public StringParameter Alias { get { return (StringParameter)this[FieldKeys.Alias]; } }
        public StringParameter DefaultValue { get { return (StringParameter)this[FieldKeys.DefaultValue]; } }
        public StringParameter Data { get { return (StringParameter)this[FieldKeys.Data]; } }
        public StringParameter PossibleVariableValues { get { return (StringParameter)this[FieldKeys.PossibleVariableValues]; } }
    }
}
