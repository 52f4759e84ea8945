/*
 * Reference that holds configuration variables. Its Factory builds the reference and its class
 * tree from one master parameter group, and each entry whose class belongs to that tree becomes a
 * ConfigurationVariable.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationVariablesReference : SpecialReference<ConfigurationVariable>
    {
        public class Factory : SpecialReferenceFactory<ConfigurationVariablesReference, ConfigurationVariablesTypes>
        {
            internal Factory()
            {
            }

            public override ConfigurationVariablesReference CreateReference(ParameterGroup masterGroup)
            {
                return new ConfigurationVariablesReference(masterGroup);
            }
            public override ConfigurationVariablesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ConfigurationVariablesTypes(masterGroup);
            }
        }

        private ConfigurationVariablesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public new ConfigurationVariablesTypes Classes { get { return (ConfigurationVariablesTypes)base.Classes; } }

        /// <summary>
        /// Returns null for a class outside the variables tree. Unlike the terms reference there is
        /// no subtype choice, so every class in the tree, including ones that do not inherit the
        /// configuration variable key, yields a ConfigurationVariable.
        /// </summary>
        protected override ConfigurationVariable CreateReferenceObjectForClass(ClassObject classObject)
        {
            ConfigurationVariableType configurationVariableClass = classObject as ConfigurationVariableType;
            if (configurationVariableClass == null)
                return null;

            return (ConfigurationVariable)new ConfigurationVariable(this);
        }
    }
}
