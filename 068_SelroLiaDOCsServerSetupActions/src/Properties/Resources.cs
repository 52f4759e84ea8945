namespace SelroLia.DOCs.ServerSetup.Actions.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strings of the setup actions (src/Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("SelroLia.DOCs.ServerSetup.Actions.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>"{0}: table {1} of reference {2} not found".</summary>
        internal static string ReferenceTableNotFound => ResourceManager.GetString("ReferenceTableNotFound", Culture);

        /// <summary>"{0}: table {1} of parameter group {2} not found".</summary>
        internal static string ParameterGroupTableNotFound => ResourceManager.GetString("ParameterGroupTableNotFound", Culture);

        /// <summary>"{0}: table {1} of one-to-many group {2} not found".</summary>
        internal static string Link1NTableNotFound => ResourceManager.GetString("Link1NTableNotFound", Culture);

        /// <summary>"{0}: table {1} of hierarchy {2} not found".</summary>
        internal static string HirarchyTableNotFound => ResourceManager.GetString("HirarchyTableNotFound", Culture);

        /// <summary>"{0}: table {1} of link {2} not found".</summary>
        internal static string LinkTableNotFound => ResourceManager.GetString("LinkTableNotFound", Culture);

        /// <summary>"{0}: table {1} not found".</summary>
        internal static string TableNotFound => ResourceManager.GetString("TableNotFound", Culture);
    }
}
