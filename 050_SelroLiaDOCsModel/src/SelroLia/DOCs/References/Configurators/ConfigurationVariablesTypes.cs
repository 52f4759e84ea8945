/*
 * Class tree for configuration variables with one Guid key, the root variable class, looked up
 * through Find.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
    public class ConfigurationVariablesTypes : SpecialClassTree<ConfigurationVariableType>
    {
        public class Keys
        {
            public static readonly Guid ConfigurationVariable = new Guid("8fb3175c-ee5d-4106-8ba6-9d782837fea2");
        }

        internal ConfigurationVariablesTypes(ParameterGroup group)
            : base(group)
        {
        }

        public ConfigurationVariableType ConfigurationVariable { get { return Find(Keys.ConfigurationVariable); } }

        /// <summary>
        /// Ignores the Guid so that every class in the tree is a ConfigurationVariableType, as the
        /// reference's cast requires.
        /// </summary>
        protected override ConfigurationVariableType CreateClassObject(Guid classGuid)
        {
            return new ConfigurationVariableType(this);
        }
    }
}
