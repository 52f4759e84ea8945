/*
 * Class node of the configuration variables tree; IsConfigurationVariable tests by Guid whether
 * the class inherits the configuration variable class.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationVariableType : ClassObject
    {
        internal ConfigurationVariableType(ConfigurationVariablesTypes owner)
            : base(owner)
        {
        }

        public new ConfigurationVariablesTypes Classes { get { return (ConfigurationVariablesTypes)base.Classes; } }
        public bool IsConfigurationVariable { get { return IsInherit(ConfigurationVariablesTypes.Keys.ConfigurationVariable); } }
    }
}
