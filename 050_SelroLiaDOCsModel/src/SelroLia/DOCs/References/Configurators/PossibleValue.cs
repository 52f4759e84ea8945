/*
 * Wraps one object of the possible-values reference, exposing its name parameter and two to-many
 * relations, configuration terms and configuration variables, each addressed by a fixed GUID key.
 * The load methods fill both relations in one relation-tree pass, synchronously or asynchronously.
 * GenerateVariables rebuilds the variables: it deletes the current ones, deserializes a filter
 * from each filter term, and collects per-variable possible values through
 * GetVariablesPossibleValues. It then creates and saves one configuration variable for each
 * variable name those filters use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Configurators.Criterias.PossibleValues;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    public class PossibleValue : SpecialReferenceObject<PossibleValuesReference>
    {
        /// <summary>
        /// Keys of the fields read through the indexer.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("ebb808a3-1a9a-49af-a114-5144c4d5d9d7");
        }

        /// <summary>
        /// Keys of the to-many relations behind ConfigurationTerms and ConfigurationVariables.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid ConfigurationTerms = new Guid("f029571b-4f65-4f53-a7fe-35f07d14b531");
            public static readonly Guid ConfigurationVariables = new Guid("cfaeae99-2072-4b52-b460-430594531e01");
        }

        internal PossibleValue(PossibleValuesReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// The explicit cast throws InvalidCastException if the underlying class is not a
        /// PossibleValueType.
        /// </summary>
        public new PossibleValueType Class
        {
            get => (PossibleValueType) base.Class;
        }

        public StringParameter Name
        {
            get => (StringParameter) this[FieldKeys.Name];
        }

        public ReferenceObjectCollection<ConfigurationTerm> ConfigurationTerms
        {
            // The as cast yields null rather than throwing when the linked collection is not of
            // the expected element type.
            get => Links.ToMany[RelationKeys.ConfigurationTerms].Objects as ReferenceObjectCollection<ConfigurationTerm>;
        }

        public ConfigurationTerm CreateConfigurationTerm(Guid listObjectClass)
        {
            // Creates the object through the base class's list-object helper, addressed by the
            // class GUID.
            return CreateListObject(RelationKeys.ConfigurationTerms, listObjectClass) as ConfigurationTerm;
        }

        public ConfigurationTerm CreateConfigurationTerm(ClassObject listObjectClass)
        {
            // Unlike the GUID overload, this creates the object directly through the relation's
            // linked reference.
            return Links.ToMany[RelationKeys.ConfigurationTerms].LinkReference.CreateReferenceObject(listObjectClass) as ConfigurationTerm;
        }

        public ReferenceObjectCollection<ConfigurationVariable> ConfigurationVariables
        {
            get => Links.ToMany[RelationKeys.ConfigurationVariables].Objects as ReferenceObjectCollection<ConfigurationVariable>;
        }

        public ConfigurationVariable CreateConfigurationVariable(Guid listObjectClass)
        {
            return CreateListObject(RelationKeys.ConfigurationVariables, listObjectClass) as ConfigurationVariable;
        }

        public ConfigurationVariable CreateConfigurationVariable(ClassObject listObjectClass)
        {
            return Links.ToMany[RelationKeys.ConfigurationVariables].LinkReference.CreateReferenceObject(listObjectClass) as ConfigurationVariable;
        }

        internal void LoadConfigurationTerms()
        {
            // Both relations go into one LoadSettings, so a single Fill call loads terms and
            // variables together.
            var loadSettings = new LoadSettings(Reference.ParameterGroup);
            loadSettings.AddRelation(RelationKeys.ConfigurationVariables);
            loadSettings.AddRelation(RelationKeys.ConfigurationTerms);
            RelationTree.Fill(this, loadSettings, false, true);
        }

        internal async ValueTask LoadConfigurationTermsAsync(CancellationToken cancellationToken)
        {
            var loadSettings = new LoadSettings(Reference.ParameterGroup);
            await loadSettings.AddRelationAsync(RelationKeys.ConfigurationVariables, cancellationToken).ConfigureAwait(false);
            await loadSettings.AddRelationAsync(RelationKeys.ConfigurationTerms, cancellationToken).ConfigureAwait(false);
            await RelationTree.FillAsync(this, loadSettings, false, true, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Генерирует варианты значения для переменных
        /// </summary>
        public async Task GenerateVariables(CancellationToken cancellationToken)
        {
            // Existing variables are deleted first, so each run regenerates them from the current
            // filter terms rather than merging with earlier output.
            await global::SelroLia.DOCs.Model.References.Reference.DeleteAsync(ConfigurationVariables, cancellationToken).ConfigureAwait(false);
            // Only ConfigurationFilterTerm entries contribute; each stored term value is
            // deserialized into a Filter using this reference's connection.
            var filter = ConfigurationTerms.OfType<ConfigurationFilterTerm>().Select(x => Filter.Deserialize(x.Term.Value, Reference.Connection)).ToArray();

            var allVariablesPossibleValues = GetVariablesPossibleValues(filter);
            foreach (var f in filter)
            {
                foreach (var variable in f.Variables)
                {
                    // A name already in ConfigurationVariables is skipped, so when several filters
                    // use the same variable name, only the first one met supplies alias, data and
                    // default value.
                    if (ConfigurationVariables.AsList.Any(v => v.VariableName == variable.Name))
                        continue;

                    var configurationVariable = CreateConfigurationVariable(ConfigurationVariablesTypes.Keys.ConfigurationVariable);
                    configurationVariable.Alias.Value = variable.Name;
                    configurationVariable.Data.Value = VariableValueSerializeManager.SerializeVariableData(variable);
                    configurationVariable.DefaultObjectValue = variable.Value;
                    // Possible values are set only for names GetVariablesPossibleValues found;
                    // other variables keep whatever the new object holds by default.
                    if (allVariablesPossibleValues.TryGetValue(variable.Name, out var possibleValues))
                        configurationVariable.PossibleVariableValues.Value = VariableValueSerializeManager.SerializePossibleValues(configurationVariable, possibleValues);
                    // Each variable is saved on its own, one after another, before the next is
                    // created.
                    await configurationVariable.EndChangesAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }

        private static Dictionary<string, IEnumerable<object>> GetVariablesPossibleValues(IEnumerable<Filter> filter)
        {
            // Term instances from all filters are grouped by their compared value; groups whose
            // key is not a Variable are skipped below.
            var termsByVariables = filter.SelectMany(x => x.Terms.OfType<Term>()).GroupBy(x => x.Value);
            var allVariablesPossibleValues = new Dictionary<string, IEnumerable<object>>();
            foreach (var g in termsByVariables)
            {
                if (!(g.Key is Variable variable))
                    continue;

                //получаем варианты значения группы (если они все одинаковые)
                var allParametersValueLists = g.OfType<ReferenceObjectTerm>().Select(x => x.Path.CurrentItem).OfType<ParameterPathItem>().Select(x => x.Parameter.ValueList).Distinct();
                // Example: if variable x is compared with two parameters sharing value list L,
                // Distinct leaves one list and L's values are added; if the parameters have
                // different lists, Count is 2 and nothing is added; with no parameter path items,
                // FirstOrDefault is null and the group is skipped.
                var valueList = allParametersValueLists.FirstOrDefault();
                // The dictionary is keyed by variable name, so two groups whose Variable keys
                // differ but share a name append to the same list.
                if (valueList != null && allParametersValueLists.Count() == 1)
                {
                    ((List<object>) allVariablesPossibleValues.GetOrAdd(variable.Name, () => new List<object>()))
                        .AddRange(valueList.Select(x => x.Value));
                }

            }
            // Variables without exactly one shared value list are absent from the result.
            return allVariablesPossibleValues;
        }
    }
}
