/*
 * Returns the given roughness name wrapped in a DynamicTypeDecorator. When the name is null or
 * empty, it returns a localized not-set message instead.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public class RoughnessAccessor : MarshalByRefObject
    {
        #region Indexers

        public DynamicTypeDecorator this[string name]
        {
            get
            {
                return new DynamicTypeDecorator(!String.IsNullOrEmpty(name)
                    ? (DynamicType) name
                    : Messages.TechnologyRoughnessNotSet);
            }
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }

        #endregion
        /// <summary>
        /// Converting the accessor itself to text gives an empty string.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
