#pragma warning disable 1591

namespace SelroLia.DOCs.Resources.Icons {
    
    /// <summary>
    ///   Icons of the product, by name (strongly typed resources: Icons.resx).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Icons {
        
        /// <summary>
        /// Stays null until ResourceManager is first read. Every property reads through that
        /// getter, so no lookup ever sees this field unset.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null by default. ResourceManager.GetObject treats a null culture as the thread's
        /// CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is internal and every member is static, so other assemblies cannot
        /// create instances and gain nothing from one.
        /// </summary>
        internal Icons() {
        }
        
        /// <summary>
        /// Creates the manager on first access and reuses it afterwards.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name is the namespace plus the class name. It must match the
                    // embedded resources name, or the first lookup throws
                    // MissingManifestResourceException.
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.Icons.Icons", typeof(Icons).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Affects every property's lookup. For example, setting a culture with no satellite set
        /// falls back to the neutral resources.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get => resourceCulture;
            set => resourceCulture = value;
        }
        
        /// <summary>
        /// GetObject returns null for an unknown key, and the cast then passes null through. A
        /// stored value of another type makes the cast throw InvalidCastException.
        /// </summary>
        public static global::System.Drawing.Icon Accesses_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Accesses_small", resourceCulture);

        /// <summary>
        /// This entry is stored as raw bytes, not as an Icon. The caller must decode it, and the
        /// cast here must stay byte[] to match the stored type.
        /// </summary>
        public static byte[] ActiveTasksFolder_small => (byte[])ResourceManager.GetObject("ActiveTasksFolder_small", resourceCulture);

        public static global::System.Drawing.Icon Application => (global::System.Drawing.Icon)ResourceManager.GetObject("Application", resourceCulture);

        public static global::System.Drawing.Icon Attachments_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Attachments_small", resourceCulture);

        public static global::System.Drawing.Icon ChangeProperties => (global::System.Drawing.Icon)ResourceManager.GetObject("ChangeProperties", resourceCulture);

        public static byte[] CompletedTasksFolder_small => (byte[])ResourceManager.GetObject("CompletedTasksFolder_small", resourceCulture);

        public static byte[] Deleted_small => (byte[])ResourceManager.GetObject("Deleted_small", resourceCulture);

        public static global::System.Drawing.Icon Documents => (global::System.Drawing.Icon)ResourceManager.GetObject("Documents", resourceCulture);

        /// <summary>
        /// Drafts and Drafts_small are separate keys with different stored types: one is an Icon
        /// and the other is a byte array.
        /// </summary>
        public static global::System.Drawing.Icon Drafts => (global::System.Drawing.Icon)ResourceManager.GetObject("Drafts", resourceCulture);

        public static byte[] Drafts_small => (byte[])ResourceManager.GetObject("Drafts_small", resourceCulture);

        public static global::System.Drawing.Icon Filter_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Filter_small", resourceCulture);

        public static global::System.Drawing.Icon Folder => (global::System.Drawing.Icon)ResourceManager.GetObject("Folder", resourceCulture);

        public static global::System.Drawing.Icon Folder32IS => (global::System.Drawing.Icon)ResourceManager.GetObject("Folder32IS", resourceCulture);

        public static global::System.Drawing.Icon FolderClosed => (global::System.Drawing.Icon)ResourceManager.GetObject("FolderClosed", resourceCulture);

        public static global::System.Drawing.Icon FolderOpen => (global::System.Drawing.Icon)ResourceManager.GetObject("FolderOpen", resourceCulture);

        public static global::System.Drawing.Icon ImageReference => (global::System.Drawing.Icon)ResourceManager.GetObject("ImageReference", resourceCulture);

        public static global::System.Drawing.Icon Inbox => (global::System.Drawing.Icon)ResourceManager.GetObject("Inbox", resourceCulture);

        /// <summary>
        /// Raw bytes, like the other byte[] entries. Inbox_small is byte[] while Inbox is an Icon.
        /// </summary>
        public static byte[] Inbox_small => (byte[])ResourceManager.GetObject("Inbox_small", resourceCulture);

        public static global::System.Drawing.Icon InputDialog_small => (global::System.Drawing.Icon)ResourceManager.GetObject("InputDialog_small", resourceCulture);

        public static global::System.Drawing.Icon Object_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Object_small", resourceCulture);

        public static global::System.Drawing.Icon Outbox => (global::System.Drawing.Icon)ResourceManager.GetObject("Outbox", resourceCulture);

        public static byte[] Outbox_small => (byte[])ResourceManager.GetObject("Outbox_small", resourceCulture);

        public static global::System.Drawing.Icon RecycleBin => (global::System.Drawing.Icon)ResourceManager.GetObject("RecycleBin", resourceCulture);

        public static global::System.Drawing.Icon Reference => (global::System.Drawing.Icon)ResourceManager.GetObject("Reference", resourceCulture);

        public static global::System.Drawing.Icon Refresh => (global::System.Drawing.Icon)ResourceManager.GetObject("Refresh", resourceCulture);

        public static global::System.Drawing.Icon Report => (global::System.Drawing.Icon)ResourceManager.GetObject("Report", resourceCulture);

        public static global::System.Drawing.Icon RunSubprocess => (global::System.Drawing.Icon)ResourceManager.GetObject("RunSubprocess", resourceCulture);

        /// <summary>
        /// Returns bytes, so this must not be treated as an Icon.
        /// </summary>
        public static byte[] Sent_small => (byte[])ResourceManager.GetObject("Sent_small", resourceCulture);

        public static global::System.Drawing.Icon SignatureTypes_small => (global::System.Drawing.Icon)ResourceManager.GetObject("SignatureTypes_small", resourceCulture);

        public static global::System.Drawing.Icon Structures_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Structures_small", resourceCulture);

        public static global::System.Drawing.Icon Task => (global::System.Drawing.Icon)ResourceManager.GetObject("Task", resourceCulture);

        public static global::System.Drawing.Icon TaskCompleteStateIcon => (global::System.Drawing.Icon)ResourceManager.GetObject("TaskCompleteStateIcon", resourceCulture);

        public static global::System.Drawing.Icon Task_small => (global::System.Drawing.Icon)ResourceManager.GetObject("Task_small", resourceCulture);

        public static global::System.Drawing.Icon ViewReferenceGroups => (global::System.Drawing.Icon)ResourceManager.GetObject("ViewReferenceGroups", resourceCulture);

        /// <summary>
        /// Each read repeats the lookup through the manager. A culture change between two reads can
        /// return different resources for the same key.
        /// </summary>
        public static global::System.Drawing.Icon WorkflowOpen => (global::System.Drawing.Icon)ResourceManager.GetObject("WorkflowOpen", resourceCulture);
    }
}
