/*
 * Resolves which file previewer, and so which preview type, applies to a file. It draws on three
 * sources: previewers configured for all users and held in the settings container's Data, a fixed
 * set of built-in previewers, and file types registered under the Files reference. Lookups by guid
 * or by extension search the configured list first and the built-in list second.
 * GetFilePreviewType instead takes a per-file custom or default previewer guid. Only when both
 * guids are empty does it fall back to the extension, trying the built-ins, then the file-type
 * registry, then the configured list. The Files reference id is resolved lazily and cached as the
 * parameter group.
 */
namespace SelroLia.DOCs.Model.FilePreview.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Model.Configuration;
    using SelroLia.DOCs.Model.FilePreview.Service;
    using SelroLia.DOCs.Model.References.Files;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Resources.Strings;

    public class FilePreviewers : SettingsContainer<FilePreviewersCollection>
    {
        /// <summary>
        /// Assigned before Load() runs, since the Connection override returns this field.
        /// </summary>
        readonly ServerConnection _connection;

        /// <summary>
        /// int.MaxValue marks the id as not yet resolved; ParameterGroupId replaces it on the first
        /// successful read.
        /// </summary>
        int _parameterGroupId = int.MaxValue;

        internal FilePreviewers( ServerConnection connection )
        {
            _connection = connection;

            Load();
        }

        public FilePreviewersCollection Previewers
        {
            get { return Data; }
        }

        public override ServerConnection Connection
        {
            get { return _connection; }
        }

        public override string Interface
        {
            get { return "FilePreviewersModulesSettings"; }
        }

        public override SettingsSharingType SharingType
        {
            get { return SettingsSharingType.AllUsersOnly; }
        }

        public override int ParameterGroupId
        {
            get
            {
                // Looks up the Files reference once and caches its Id. While the reference is
                // missing this throws InvalidOperationException and keeps the sentinel, so the
                // next read tries again.
                if( _parameterGroupId == int.MaxValue )
                {
                    var fileReference = Connection.ReferenceCatalog.Find( SpecialReference.Files ) ?? throw new InvalidOperationException( string.Format(Messages.ReferenceNotFoundException, Texts.FilesText ) );
                    _parameterGroupId = fileReference.Id;
                }

                return _parameterGroupId;
            }
        }

        public override bool SupportsViews
        {
            get { return false; }
        }

        public FilePreviewer GetFilePreviewer( Guid guid )
        {
            // Guid.Empty equals default and is rejected. A configured entry with a built-in's guid
            // shadows that built-in; null comes back when neither list matches.
            if( guid == default ) throw new ArgumentNullException( nameof( guid ) );

            return FindPreviewer( Previewers, guid ) ?? FindPreviewer( InternalFilePreviewers.All, guid );
        }

        public FilePreviewer GetFilePreviewer( string extension )
        {
            if( string.IsNullOrWhiteSpace( extension ) ) throw new ArgumentNullException( nameof( extension ) );

            // TrimStart removes every leading dot: ".PNG" becomes "png", which finds the picture
            // built-in unless a configured previewer lists png first.
            extension = extension.TrimStart( '.' ).ToLower();

            return FindPreviewer( Previewers, extension ) ?? FindPreviewer( InternalFilePreviewers.All, extension );
        }

        public FilePreviewType GetFilePreviewType(Guid customFilePreviewerGuid, Guid defaultFilePreviewerGuid, string extension)
        {
            // A non-empty custom guid wins over the default; when both are empty, no explicit
            // previewer was chosen and the extension path below runs.
            var guid = GetPreviewerGuid(customFilePreviewerGuid, defaultFilePreviewerGuid);
            FilePreviewer filePreviewer;
            if( guid != Guid.Empty )
            {
                filePreviewer = GetFilePreviewer( guid );
                // An explicit guid that matches no previewer yields null, with no fallback to the
                // extension.
                if(filePreviewer is null)
                    return null;

                // Built-ins are resolved through GetFilePreviewTypeByAssembly, configured
                // previewers through GetFilePreviewType.
                if(InternalFilePreviewers.All.Contains(filePreviewer))
                    return filePreviewer.GetFilePreviewTypeByAssembly();

                return filePreviewer.GetFilePreviewType();
            }
            // Reached only when both guids are empty; a null extension throws here.
            extension = extension.TrimStart( '.' ).ToLower();
            // Unlike GetFilePreviewer(string), built-ins take precedence over configured
            // previewers here. Example: ".JPG" becomes "jpg", which the picture built-in lists, so
            // its assembly-based type is returned.
            filePreviewer = InternalFilePreviewers.All.Where( p => p.Extensions.Contains( extension ) )?.FirstOrDefault();
            if(filePreviewer != null)
                return filePreviewer.GetFilePreviewTypeByAssembly();

            // Next comes the previewer named by the registered file type, then any configured
            // previewer listing the extension; null if none matches.
            filePreviewer = GetFilePreviewerByFileType( extension ) ?? FindPreviewer( Previewers, extension );

            return filePreviewer?.GetFilePreviewType();
        }

        static FilePreviewer FindPreviewer( List<FilePreviewer> previewers, Guid guid )
        {
            // Returns the first match in list order. Previewers can be passed here because its
            // collection type derives from List<FilePreviewer>.
            return previewers.FirstOrDefault(p => p.Guid == guid);
        }

        static FilePreviewer FindPreviewer( List<FilePreviewer> previewers, string extension )
        {
            return previewers.FirstOrDefault(p => p.Extensions.Contains(extension));
        }

        static Guid GetPreviewerGuid( Guid customFilePreviewerGuid, Guid defaultFilePreviewerGuid )
        {
            // Returns Guid.Empty when both inputs are empty; callers treat that as no previewer
            // chosen.
            if( customFilePreviewerGuid != Guid.Empty ) return customFilePreviewerGuid;

            return defaultFilePreviewerGuid;
        }

        /// <summary>
        /// Maps an extension to the previewer its registered file type names. Throws if the Files
        /// reference is missing or its classes are not FileTypes. Returns null when no file type
        /// has the extension or the type names no previewer.
        /// </summary>
        FilePreviewer GetFilePreviewerByFileType( string extension )
        {
            var reference = Connection.ReferenceCatalog.Find( SpecialReference.Files );
            if( reference == null ) throw new InvalidOperationException( string.Format(Messages.ReferenceNotFoundException, Texts.FilesText ) );

            var fileTypes = reference.Classes as FileTypes;
            if(fileTypes == null ) throw new InvalidOperationException("fileTypes is null");

            var fileType = fileTypes.GetFileTypeByExtension(extension);
            if(fileType == null) return null;

            var guid = GetPreviewerGuid( fileType.CustomFilePreviewerGuid, fileType.DefaultFilePreviewerGuid );

            if( guid != Guid.Empty )
            {
                // The guid is non-empty here, so GetFilePreviewer's argument check cannot throw,
                // though it may still return null.
                return GetFilePreviewer( guid );
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fixed previewers with empty assembly paths, built once by the static constructor and
        /// shared by every FilePreviewers instance.
        /// </summary>
        public static class InternalFilePreviewers
        {
            public static readonly List<FilePreviewer> All;

            public static readonly FilePreviewer IconTypeFilePreviewer;

            public static readonly FilePreviewer PictureTypeFilePreviewer;

            public static readonly FilePreviewer WebTypeFilePreviewer;

            public static readonly FilePreviewer TextTypeFilePreviewer;

            public static readonly FilePreviewer RichTextTypeFilePreviewer;

            public static readonly Guid DevExpressPdfFilePreviewerGuid = new Guid("36BC2454-57E1-4145-A580-311F1CC663A9");

            static InternalFilePreviewers()
            {
                // Extensions are stored lowercase without dots, matching the normalized input of
                // the lookups above.
                IconTypeFilePreviewer = new FilePreviewer() { AssemblyName = "icon", AssemblyPath = string.Empty, Guid = new Guid( "1CF84148-148C-44C6-9182-AF457C8A7EDA" ), ErrorMessage = Texts.ErrorPreviewMessageText, Name = Texts.IcoPreviewModuleText, Extensions = new List<string> { "ico" }, Platform = CPUDigitCapacity.AnyCPU };

                PictureTypeFilePreviewer = new FilePreviewer() { AssemblyName = "picture", AssemblyPath = string.Empty, Guid = new Guid( "C8E57DDE-8CC8-4ACE-BC94-1307B5FFE956" ), ErrorMessage = Texts.ErrorPreviewMessageText, Name = Texts.ImagePreviewModuleText, Extensions = new List<string> { "bmp", "jpeg", "jpg", "wmf", "emf", "png", "gif", "tif", "tiff", "svg" }, Platform = CPUDigitCapacity.AnyCPU };

                WebTypeFilePreviewer = new FilePreviewer() { AssemblyName = "web", AssemblyPath = string.Empty, Guid = new Guid( "8377BF5D-94B5-4F46-8BAD-2C0377D07C95" ), ErrorMessage = Texts.ErrorPreviewMessageText, Name = Texts.HtmlPreviewModuleText, Extensions = new List<string> { "htm", "html" }, Platform = CPUDigitCapacity.AnyCPU };

                TextTypeFilePreviewer = new FilePreviewer() { AssemblyName = "text", AssemblyPath = string.Empty, Guid = new Guid( "1C4C3F76-F556-4FBA-AD7E-293118A1F2B9" ), ErrorMessage = Texts.ErrorPreviewMessageText, Name = Texts.TextPreviewModuleText, Extensions = new List<string> { "ini", "txt", "cs", "log", "c", "cpp", "h", "inf" }, Platform = CPUDigitCapacity.AnyCPU };

                RichTextTypeFilePreviewer = new FilePreviewer() { AssemblyName = "richtext", AssemblyPath = string.Empty, Guid = new Guid( "CCA22E6A-CCC7-4364-ADF7-5F9BD118A7D8" ), ErrorMessage = Texts.ErrorPreviewMessageText, Name = Texts.RtfPreviewModuleText, Extensions = new List<string> { "rtf" }, Platform = CPUDigitCapacity.AnyCPU };

                // List order decides which built-in is found first in extension searches; no
                // extension appears in two entries.
                All = new List<FilePreviewer>()
                {
                    IconTypeFilePreviewer,
                    PictureTypeFilePreviewer,
                    WebTypeFilePreviewer,
                    TextTypeFilePreviewer,
                    RichTextTypeFilePreviewer
                };
            }
        }
    }
}
