/*
 * Keeps a configuration term's filter in step with its Term text. The filter is parsed from that
 * string when the object loads and again whenever the Term parameter changes, and it is dropped
 * when links are reset. The parsed filter is cached in ConfigurationFilter, and
 * LoadConfigurationFilter parses only when that cache is empty, so every reparse path clears it
 * first.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationFilterTerm : ConfigurationTerm
    {
        /// <summary>
        /// After ResetLinks this stays null until the next load or Term change; reading it does not
        /// reload it.
        /// </summary>
        internal Filter ConfigurationFilter { get; private set; }

        internal ConfigurationFilterTerm(ConfigurationTermsReference reference)
            : base(reference)
        {
        }

        protected override bool OnLoaded()
        {
            LoadConfigurationFilter();
            return base.OnLoaded();
        }
        protected override void OnParameterChanged(Parameter p, object oldValue)
        {
            base.OnParameterChanged(p, oldValue);

            if (p.ParameterInfo.Guid == ConfigurationTerm.FieldKeys.Term)
            {
                // Clearing first forces a fresh parse, because loading skips deserialization while
                // a filter is cached.
                ConfigurationFilter = null;
                LoadConfigurationFilter();
            }
        }

        internal override void ResetLinks()
        {
            base.ResetLinks();
            ConfigurationFilter = null;
        }

        private void LoadConfigurationFilter()
        {
            if (ConfigurationFilter == null)
                ConfigurationFilter = Filter.Deserialize(Term.Value, Reference.Connection);

            if (ConfigurationFilter.MainReference != null && !ConfigurationFilter.MainReference.DescriptionLoaded)
                ConfigurationFilter.MainReference.RefreshDescription();
        }

        public new StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }
        public GuidParameter ReferenceGroup { get { return (GuidParameter)this[FieldKeys.ReferenceGroup]; } }
        public GuidParameter LinkGroup { get { return (GuidParameter)this[FieldKeys.LinkGroup]; } }
        public StringParameter Term { get { return (StringParameter)this[FieldKeys.Term]; } }
    }
}
