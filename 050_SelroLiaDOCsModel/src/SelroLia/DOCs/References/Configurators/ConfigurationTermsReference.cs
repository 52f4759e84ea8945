/*
 * Reference that holds configuration terms and decides which object type each entry becomes. Its
 * Factory builds both the reference and its class tree from the same master parameter group.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationTermsReference : SpecialReference<ConfigurationTerm>
    {
        public class Factory : SpecialReferenceFactory<ConfigurationTermsReference, ConfigurationTermsTypes>
        {
            internal Factory()
            {
            }

            public override ConfigurationTermsReference CreateReference(ParameterGroup masterGroup)
            {
                return new ConfigurationTermsReference(masterGroup);
            }
            public override ConfigurationTermsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ConfigurationTermsTypes(masterGroup);
            }
        }

        private ConfigurationTermsReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// Returns null for any class outside this tree. Classes that inherit the filter-term class
        /// get a ConfigurationFilterTerm, so their filter is parsed from Term on load; every other
        /// term class gets a plain ConfigurationTerm.
        /// </summary>
        protected override ConfigurationTerm CreateReferenceObjectForClass(ClassObject classObject)
        {
            ConfigurationTermType configurationTermClass = classObject as ConfigurationTermType;
            if (configurationTermClass == null)
                return null;

            return configurationTermClass.IsFilterTerm ? new ConfigurationFilterTerm(this) : (ConfigurationTerm)new ConfigurationTerm(this);
        }

        public new ConfigurationTermsTypes Classes { get { return (ConfigurationTermsTypes)base.Classes; } }
    }
}
