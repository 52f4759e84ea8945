/*
 * Holds the inputs needed to create a parameter on a reference, and lets callers check that the
 * required ones are present before use.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries.References.Creators
{
    internal record ParameterCreatorData(ReferenceInfo ReferenceInfo, 
        string ParameterName,
        string TableName,
        ParameterType Type,
        object DefaultValue)
    {
        /// <summary>
        /// Checks run in order, so only the first missing value is reported. An empty name also
        /// throws ArgumentNullException, and DefaultValue is never checked, so it may be null.
        /// </summary>
        public void Validate()
        {
            if (ReferenceInfo == null)
                throw new ArgumentNullException(nameof(ReferenceInfo));

            if (string.IsNullOrEmpty(ParameterName))
                throw new ArgumentNullException(nameof(ParameterName));

            if (string.IsNullOrEmpty(TableName))
                throw new ArgumentNullException(nameof(TableName));

            if (Type == null)
                throw new ArgumentNullException(nameof(Type));
        }
    }
}
