/*
 * Implements criteria identified by a Code string, whose value is a CustomCriteriaValue: a chosen
 * PossibleValue plus named variable values. The value is kept as XML. It is read with XmlReader
 * into a CustomCriteriaValue bound to the reference connection and the owning Configurator, and
 * written with XmlSerializerManager. In ConfigurationSettings the values sit in
 * CustomCriteriaValues and are matched to a criterion by Code, which is why saving fills Code from
 * Name when it is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.References.Configurators
{
    public class CustomCriteria : ConfigurationCriteria
    {
        #region Overrided methods

        /// <summary>
        /// Category criteria, which derive from this class, may be saved without a Code; any other
        /// criterion with an empty Code is refused.
        /// </summary>
        protected override void ValidateSaving()
        {
            if (Code.IsEmpty && !Class.IsCategoryTypeCriteria)
            {
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.NotSetCodeParameterError);
            }

            base.ValidateSaving();
        }

        protected override Boolean OnSaving()
        {
            // Filling comes before the base saving logic, so a criterion with only Name set still
            // gets a Code.
            this.FillCriteriaCodeParameter();
            return base.OnSaving();
        }

        protected override ValueTask<bool> OnSavingAsync(CancellationToken token)
        {
            this.FillCriteriaCodeParameter();
            return base.OnSavingAsync(token);
        }

        internal override object DeserializeValue(string valueString)
        {
            // Null or empty input gives null, not an empty value object.
            if (valueString.IsNullOrEmpty())
            {
                return null;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            using (XmlReader reader = XmlReader.Create(new StringReader(valueString), settings))
            {
                // MasterObject is passed with as, so it reaches CustomCriteriaValue as null when
                // the owner is not a Configurator.
                CustomCriteriaValue criteriaValue = new CustomCriteriaValue(this.Reference.Connection, this.MasterObject as Configurator);
                try
                {
                    criteriaValue.ReadXml(reader);
                }
                catch (XmlException)
                {
                    // Malformed XML does not throw: whatever was read before the error is dropped
                    // and an empty value is returned.
                    criteriaValue.Value = null;
                    criteriaValue.VariableValues.Clear();
                }

                return criteriaValue;
            }
        }

        internal override async ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            if (valueString.IsNullOrEmpty())
            {
                return null;
            }

            XmlReaderSettings settings = new XmlReaderSettings();
            StringReader textReader = new StringReader(valueString);
            using XmlReader reader = XmlReader.Create(textReader, settings);

            CustomCriteriaValue criteriaValue = new CustomCriteriaValue(this.Reference.Connection, this.MasterObject as Configurator);
            await criteriaValue.ReadXmlAsync(reader, cancellationToken).ConfigureAwait(false);

            return criteriaValue;
        }

        internal override String SerializeValue(Object value)
        {
            if (value is PossibleValue possibleValue)
            {
                // Example: a PossibleValue with variables Width and Height yields their default
                // values under those two names. Two variables with the same VariableName make Add
                // throw ArgumentException.
                Dictionary<string, object> variableValues = new Dictionary<string, object>();

                foreach (ConfigurationVariable variable in possibleValue.ConfigurationVariables)
                {
                    variableValues.Add(variable.VariableName, variable.DefaultObjectValue);
                }

                return XmlSerializerManager.Serialize(new CustomCriteriaValue() { Value = possibleValue, VariableValues = variableValues }, this.Reference.Connection, true, true);
            }

            if (value is CustomCriteriaValue criteriaValue)
            {
                return XmlSerializerManager.Serialize(criteriaValue, this.Reference.Connection, true, true);
            }

            // Other types and null give an empty string.
            return String.Empty;
        }

        public override void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
            // An entry belongs to this criterion when the CustomCriteria owning its Value has the
            // same Code; the first such entry is removed before the new one is added.
            CustomCriteriaValue customCriteriaValue = configurationSettings.CustomCriteriaValues.FirstOrDefault(v => (v.Value?.MasterObject as CustomCriteria)?.Code.Value == this.Code.Value);
            if (customCriteriaValue != null)
            {
                configurationSettings.CustomCriteriaValues.Remove(customCriteriaValue);
            }

            // A null or non-value argument, or one without a chosen Value, only clears the old
            // entry.
            if (value is CustomCriteriaValue criteriaValue && criteriaValue.Value != null)
            {
                // Criteria and Apply are written into the passed object itself before it is
                // stored.
                criteriaValue.Criteria = this;
                criteriaValue.Apply = apply;

                configurationSettings.CustomCriteriaValues.Add(criteriaValue);
            }
        }

        public override object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            CustomCriteriaValue customCriteriaValue = configurationSettings.CustomCriteriaValues.FirstOrDefault(v => (v.Value?.MasterObject as CustomCriteria)?.Code.Value == this.Code.Value);
            // apply is true only when a matching entry exists and its Apply is true; with no entry
            // the result is null and false.
            apply = customCriteriaValue?.Apply == true;
            return customCriteriaValue;
        }

        #endregion

        #region Methods

        private void FillCriteriaCodeParameter()
        {
            // Example: Name "Color" with an empty Code makes Code "Color"; a Code that is already
            // set is kept.
            if (this.Code.IsEmpty && !this.Class.IsCategoryTypeCriteria)
            {
                this.Code.Value = this.Name.Value;
            }
        }

        /// <summary>
        /// Both overloads create a possible value in the PossibleValues relation and return null if
        /// the created object is not a PossibleValue.
        /// </summary>
        public PossibleValue AddPossibleValue(Guid listObjectClass)
        {
            return this.CreateListObject(RelationKeys.PossibleValues, listObjectClass) as PossibleValue;
        }

        public PossibleValue AddPossibleValue(ClassObject listObjectClass)
        {
            return this.Links.ToMany[RelationKeys.PossibleValues].LinkReference.CreateReferenceObject(listObjectClass) as PossibleValue;
        }

        #endregion

        #region Construction

        internal CustomCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }

        #endregion

        #region Public properties

        public ReferenceObjectCollection<PossibleValue> PossibleValues
        {
            get { return this.Links.ToMany[RelationKeys.PossibleValues].Objects as ReferenceObjectCollection<PossibleValue>; }
        }

        public StringParameter Code
        {
            get { return (this[ConfigurationCriteria.FieldKeys.Code] as StringParameter); }
        }

        #endregion
    }
}
