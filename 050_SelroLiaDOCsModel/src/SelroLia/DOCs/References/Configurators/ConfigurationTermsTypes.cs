/*
 * Class tree for configuration terms, with Guid keys for the root term class and the filter-term
 * class, looked up through Find.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationTermsTypes : SpecialClassTree<ConfigurationTermType>
    {
        public class Keys
        {
            public static readonly Guid ConfigurationTerms = new Guid("f029571b-4f65-4f53-a7fe-35f07d14b531");
            public static readonly Guid FilterTerm = new Guid("1a4184b9-d302-4306-99da-c90899161a09");
        }

        internal ConfigurationTermsTypes(ParameterGroup group)
            : base(group)
        {
        }

        public ConfigurationTermType ConfigurationTerms { get { return Find(Keys.ConfigurationTerms); } }
        public ConfigurationTermType FilterTerm { get { return Find(Keys.FilterTerm); } }

        /// <summary>
        /// The Guid is ignored: every class in this tree becomes a ConfigurationTermType, which the
        /// reference relies on when it casts classes.
        /// </summary>
        protected override ConfigurationTermType CreateClassObject(Guid classGuid)
        {
            return new ConfigurationTermType(this);
        }
    }
}
