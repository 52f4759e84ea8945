/*
 * Represents a reference catalog folder as a menu link whose folder is looked up lazily in the
 * connection's reference catalog by FolderFullName. Children come by one of two paths.
 * LoadChildLinks fills an empty group with reference links and nested folder groups and marks it
 * loaded, while the internal constructor that takes a folder object calls Children.Sort, which
 * runs the collection's folder synchronization. Text falls back to the folder name when no title
 * of its own is stored.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Элемент списка ссылок для указания папки
    /// </summary>
    [Serializable]
    public sealed class ReferenceCatalogFolderGroup : MenuLink
    {
        /// <summary>
        /// Address given to the folder whose Id is 1 when that group has no Address of its own.
        /// </summary>
        static readonly string _rootFolderAddress = "AllReferences";
        public ReferenceCatalogFolderGroup()
            : base()
        { }

        public ReferenceCatalogFolderGroup(bool isRoot)
            : base(isRoot)
        { }

        /// <summary>
        /// Копирующий конструктор
        /// </summary>
        /// <param name="source">Копируемый экземпляр</param>
        public ReferenceCatalogFolderGroup(ReferenceCatalogFolderGroup source)
            : base(source)
        {
            this.FolderFullName = source.FolderFullName;
            this.ChildLinksLoaded = source.ChildLinksLoaded;

            // Children were already cloned by the base constructor, so LoadChildLinks adds links
            // only when the source had none and was not marked loaded.
            if (!source.ChildLinksLoaded)
                LoadChildLinks();
        }

        // конструктор способен загружать сам себя
        private ReferenceCatalogFolderGroup(string folderFullName, string address, MenuLinkGroup parent)
        {
            this.FolderFullName = folderFullName;
            this.Address = address;
            // Parent is set before loading because the folder lookup reads Configuration, and this
            // group has no configuration of its own, so the value comes from the parent.
            this.Parent = parent;
            LoadChildLinks();
        }

        internal ReferenceCatalogFolderGroup(ReferenceCatalogFolder folder, WebConfiguration config)
        {
            ReferenceCatalogFolder = folder;
            Address = folder.Name;
            Configuration = config;
            // Sorting here synchronizes the new group's children with the folder's references and
            // subfolders, which needs the folder and configuration set on the lines above.
            Children.Sort();
        }

        // признак того что дочерние элементы в представляемую папку уже загружены
        [XmlAttribute("ChildLinksLoaded")]
        public bool ChildLinksLoaded { get; set; }

        internal void LoadChildLinks()
        {
            // Loads only into an empty group that is not yet marked loaded and whose folder
            // resolves; otherwise ChildLinksLoaded is left as it was.
            if (!ChildLinksLoaded && !HasChildren && ReferenceCatalogFolder != null)
            {
                // Each link is inserted at index 0, which reverses the name order, and folders go
                // in after references, so references A, B and folders X, Y end up as Y, X, B, A.
                // Each nested folder group loads its own children in its constructor, and every
                // insert runs the collection's depth check.
                foreach (var r in ReferenceCatalogFolder.References.OrderBy(x => x.Name))
                    Children.Insert(0, new ReferenceLink { Reference = r, Address = r.Description.TableName });
                foreach (var f in ReferenceCatalogFolder.Folders.OrderBy(x => x.Name))
                    Children.Insert(0, new ReferenceCatalogFolderGroup(f.FullName, SelroLia.DOCs.Common.Helpers.Transliterator.TransliterateString(f.Name), this));

                this.ChildLinksLoaded = true;
            }
        }

        /// <summary>
        /// Заголовок ссылки
        /// </summary>
        [XmlIgnore]
        public override string Text
        {
            // An empty SourceText means the title follows the folder name, and setting the
            // folder's own name stores empty for the same reason.
            get { return (string.IsNullOrEmpty(this.SourceText) && this.ReferenceCatalogFolder != null) ? this.ReferenceCatalogFolder.Name : this.SourceText; }
            set
            {
                if (this.ReferenceCatalogFolder != null && value == this.ReferenceCatalogFolder.Name)
                    this.SourceText = string.Empty;
                else
                    this.SourceText = value;
            }
        }

        /// <summary>
        /// Получает и устанавливает полное имя (с полным путем) папки.
        /// </summary>
        /// <value>Полное имя папки.</value>
        [XmlAttribute("FolderFullName")]
        public string FolderFullName { get; set; }

        private ReferenceCatalogFolder _referenceCatalogFolder;
        /// <summary>
        /// Папка каталога
        /// </summary>
        [XmlIgnore]
        public ReferenceCatalogFolder ReferenceCatalogFolder
        {
            get
            {
                if (_referenceCatalogFolder == null)
                {
                    // The lookup repeats on each read for as long as it finds nothing.
                    _referenceCatalogFolder = this.Configuration.Connection.ReferenceCatalog.FindFolder(this.FolderFullName);
                    if (_referenceCatalogFolder?.Id == 1 && string.IsNullOrEmpty(Address))
                        Address = _rootFolderAddress;
                }

                return _referenceCatalogFolder;
            }
            set
            {
                // Setting the folder keeps FolderFullName in step, so the serialized attribute
                // names the same folder; null clears both.
                _referenceCatalogFolder = value;
                this.FolderFullName = _referenceCatalogFolder?.FullName;
            }
        }

        /// <summary>
        /// Сделать копию объекта
        /// </summary>
        /// <returns>Копия объекта</returns>
        public override MenuLinkGroup Clone()
        {
            return new ReferenceCatalogFolderGroup(this);
        }

    }
}
