/*
 * Applies the same pair of design context checks to reference objects. Each compares the object's
 * SystemFields.DesignContextId either with the active design context from its reference's
 * configuration settings or with a given context.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.ModificationObjects;
using SelroLia.DOCs.Model.References.Versions;

namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts
{
    public static class ReferenceObjectExtensions
    {
        public static bool IsSubstituteInActiveDesignContext( this ReferenceObject referenceObject )
        {
            var configurationSettings = referenceObject.Reference.ConfigurationSettings;

            // Gives false when the reference has no configuration settings or no active context is
            // set.
            if ( configurationSettings?.ActiveDesignContext is null )
                return false;

            var referenceObjectDesignContextGuid = referenceObject.SystemFields.DesignContextId;
            return referenceObjectDesignContextGuid == configurationSettings.ActiveDesignContext.Id;
        }

        public static bool IsSubstituteInDesignContext(this ReferenceObject referenceObject, DesignContextObject designContext )
        {
            // A null or main context gives false before any Id comparison.
            if ( designContext is null || designContext.IsMain )
                return false;

            var referenceObjectDesignContextGuid = referenceObject.SystemFields.DesignContextId;
            return referenceObjectDesignContextGuid == designContext.Id;
        }
    }
}
