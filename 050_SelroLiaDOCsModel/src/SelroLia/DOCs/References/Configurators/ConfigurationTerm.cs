/*
 * Base object for entries of the configuration terms reference, giving typed access to its class.
 */
using System;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationTerm : SpecialReferenceObject<ConfigurationTermsReference>
    {
        /// <summary>
        /// Guids that select the name, reference group, link group and term-text parameters through
        /// the object's indexer; subclasses reach them under the same names.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("92d2b1ae-b2ec-4c12-b2de-2aa94c3f3cb6");
            public static readonly Guid ReferenceGroup = new Guid("e8a76e9a-8526-452d-ae8d-b909d3eb8c8e");
            public static readonly Guid LinkGroup = new Guid("8f20f999-de19-495f-a087-3d3f4e44f720");
            public static readonly Guid Term = new Guid("c767d6eb-e4b9-4639-a44d-0dd8339ec906");
        }

        internal ConfigurationTerm(ConfigurationTermsReference reference)
            : base(reference)
        {
        }

        public new ConfigurationTermType Class
        {
            get { return (ConfigurationTermType)base.Class; }
        }
    }
}
