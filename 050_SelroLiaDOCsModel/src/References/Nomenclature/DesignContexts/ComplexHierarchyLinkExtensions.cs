/*
 * Extension checks that tell whether a complex hierarchy link belongs to a design context. The
 * context is either the one active in its reference's configuration settings or one passed in.
 * Each check compares the link's DesignContextId with that context's Id.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Versions;

namespace SelroLia.DOCs.Model.References.Nomenclature.DesignContexts
{
    public static class ComplexHierarchyLinkExtensions
    {
        public static bool IsSubstituteInActiveDesignContext( this ComplexHierarchyLink hierarchyLink )
        {
            var configurationSettings = hierarchyLink.Reference.ConfigurationSettings;

            // Missing configuration settings or no active context gives false before any Id is
            // read.
            if ( configurationSettings?.ActiveDesignContext is null )
                return false;

            var referenceObjectDesignContextGuid = hierarchyLink.SystemFields.DesignContextId;
            return referenceObjectDesignContextGuid == configurationSettings.ActiveDesignContext.Id;
        }

        public static bool IsSubstituteInDesignContext( this ComplexHierarchyLink hierarchyLink, DesignContextObject designContext )
        {
            // The main context never counts, even when the Ids match, while the active-context
            // check above has no such test.
            if ( designContext is null || designContext.IsMain )
                return false;

            var referenceObjectDesignContextGuid = hierarchyLink.SystemFields.DesignContextId;
            return referenceObjectDesignContextGuid == designContext.Id;
        }
    }
}
