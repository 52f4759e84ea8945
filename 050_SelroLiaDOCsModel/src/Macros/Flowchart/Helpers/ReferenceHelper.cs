/*
 * Finds ReferenceInfo entries in the connection's reference catalog by name, GUID or
 * SpecialReference, and creates Reference instances from them. Every Create overload ends in the
 * ReferenceInfo overload, where throwOnError decides whether a missing reference or a failed
 * creation throws or yields null.
 */
using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Helpers
{
    /// <summary>
    /// Помощник справочника.
    /// </summary>
    public static class ReferenceHelper
    {
        #region Методы

        public static ReferenceInfo Find(ServerConnection connection, string referenceName)
        {
            // Trimming means surrounding spaces in a name do not change the lookup; a null name
            // fails here.
            referenceName = referenceName.Trim();

            return connection.ReferenceCatalog.Find(referenceName);
        }

        public static ReferenceInfo Find(ServerConnection connection, Guid referenceGuid)
        {
            return connection.ReferenceCatalog.Find(referenceGuid);
        }

        public static ReferenceInfo Find(ServerConnection connection, SpecialReference reference)
        {
            return connection.ReferenceCatalog.Find(reference);
        }

        public static Reference Create(ServerConnection connection, string referenceName, bool prototypeMode = false, bool throwOnError = true)
        {
            return Create(Find(connection, referenceName), prototypeMode, throwOnError);
        }

        public static Reference Create(ServerConnection connection, Guid referenceGuid, bool prototypeMode = false, bool throwOnError = true)
        {
            return Create(Find(connection, referenceGuid), prototypeMode, throwOnError);
        }

        public static Reference Create(ServerConnection connection, SpecialReference reference, bool prototypeMode = false, bool throwOnError = true)
        {
            return Create(Find(connection, reference), prototypeMode, throwOnError);
        }

        public static Reference Create(ReferenceInfo referenceInfo, bool prototypeMode = false, bool throwOnError = true)
        {
            if (referenceInfo is null)
            {
                // A reference that was not found throws ArgumentNullException only when
                // throwOnError is set.
                if (throwOnError)
                {
                    throw new ArgumentNullException(nameof(referenceInfo));
                }

                return null;
            }

            try
            {
                return referenceInfo.CreateReference(prototypeMode);
            }
            catch
            {
                if (throwOnError)
                {
                    // A bare rethrow keeps the original exception and its stack trace.
                    throw;
                }
            }

            return null;
        }

        #endregion
    }
}
