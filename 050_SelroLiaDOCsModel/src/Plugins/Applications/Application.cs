/*
 * Abstract record of a registered program whose Guid alone defines identity, with subclasses
 * supplying Type and ReadOnly; ToLocalSettings copies its stored fields into a LocalAppSettings.
 */
namespace SelroLia.DOCs.Model.Plugins.Applications
{
    using System;
    using System.Diagnostics;


    [DebuggerDisplay("{" + nameof(Name) + "} ({" + nameof(AssemblyPath) + "})")]
    public abstract class Application
    {
        /// <summary>
        /// Идентификационный номер.
        /// </summary>
        public virtual Guid Guid { get; protected set; }

        /// <summary>
        /// Наименование программы.
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Описание программы.
        /// </summary>
        public virtual string Description { get; set; }

        /// <summary>
        /// Путь к исполняемому файлу.
        /// </summary>
        public virtual string AssemblyPath { get; set; }

        public abstract ApplicationType Type { get; }
        public abstract bool ReadOnly { get; }

        internal LocalAppSettings ToLocalSettings()
        {
            // Guid becomes Key; Type and ReadOnly are not carried over.
            return new LocalAppSettings
            {
                Key = this.Guid,
                Name = this.Name,
                Description = this.Description,
                AssemblyPath = this.AssemblyPath
            };
        }

        /// <summary>
        /// Hashing uses only Guid, so changing it through the protected setter while the object
        /// sits in a hashed collection makes later lookups miss it.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Guid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            Application app = obj as Application;
            // Null or non-Application input gives false; instances of different subclasses with
            // the same Guid compare equal.
            return app != null && app.Guid == this.Guid;
        }
    }
}
