/*
 * Describes one file preview plugin entry that can be saved to and read from XML, and is
 * identified only by its Guid for equality and hashing. The array overload of
 * TryLoadFilePreviewersFromFile loads an assembly file and keeps exported types that implement
 * IFilePreviewControl and carry a FilePreviewerDescriptionAttribute not flagged to be ignored. It
 * builds one entry per such type from the attribute, and the single overload takes the first of
 * them. The two Get methods turn an entry into a FilePreviewType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Service;

namespace SelroLia.DOCs.Model.FilePreview.Settings
{
    [XmlRoot("Previewer", IsNullable = false)]
    public class FilePreviewer
    {
        [XmlElement("Guid", IsNullable = false)]
        public Guid Guid { get; set; }

        [XmlElement("Name", IsNullable = false)]
        public string Name { get; set; }

        [XmlElement("AssemblyPath", IsNullable = false)]
        public string AssemblyPath { get; set; }

        [XmlElement("AssemblyName")]
        public string AssemblyName { get; set; }

        [XmlElement("ErrorMessage")]
        public string ErrorMessage { get; set; }

        [XmlElement("Platform")]
        public CPUDigitCapacity Platform { get; set; }
        [XmlArray("Extensions"), XmlArrayItem("Ext")]
        public List<string> Extensions { get; set; }

        [XmlElement("RunInCurrentProcess")]
        public bool RunInCurrentProcess { get; set; }

        public FilePreviewer()
        {
            // Each new instance gets a fresh Guid, and XmlSerializer then overwrites it through
            // the setter, so identity survives a round trip through XML.
            Guid = Guid.NewGuid();

            // These defaults keep members non-null, and ToString relies on that for Name.
            Name = string.Empty;
            AssemblyPath = string.Empty;
            AssemblyName = string.Empty;
            ErrorMessage = string.Empty;
            Platform = default(CPUDigitCapacity);
            Extensions = new List<string>();
            RunInCurrentProcess = false;
        }

        public override int GetHashCode()
        {
            // Hashing uses only the Guid to match Equals, so two entries with the same Guid but
            // different names count as one key.
            return Guid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // An exact type match is required, so an instance of a derived type never equals a
            // base instance, even with the same Guid.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            FilePreviewer filePreviewer = ( FilePreviewer )obj;
            return this.Guid == filePreviewer.Guid;
        }

        public static bool operator ==(FilePreviewer lh, FilePreviewer rh)
        {
            // A null left side is equal only to another null, which avoids calling Equals on null.
            if (lh is not null)
                return lh.Equals(rh);

            return rh is null;
        }

        public static bool operator !=(FilePreviewer lh, FilePreviewer rh)
        {
            return !(lh == rh);
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns true even when the assembly has no qualifying types, and in that case
        /// filePreviewer is null, as FirstOrDefault yields for an empty array.
        /// </summary>
        public static bool TryLoadFilePreviewersFromFile(string filePath, out FilePreviewer filePreviewer)
        {
            filePreviewer = null;

            FilePreviewer[] filePreviewers;
            if (TryLoadFilePreviewersFromFile(filePath, out filePreviewers))
            {
                filePreviewer = filePreviewers.FirstOrDefault();
                return true;
            }

            return false;
        }
        public static bool TryLoadFilePreviewersFromFile(string filePath, out FilePreviewer[] filePreviewers)
        {
            // The directory of the running assembly decides below whether a plugin path is stored
            // relative to it.
            string currentAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            filePreviewers = null;
            List<FilePreviewer> filePreviewersList = new List<FilePreviewer>();

            // A missing file returns false and leaves filePreviewers null.
            if (!File.Exists(filePath))
            {
                return false;
            }

            Assembly assembly = null;
            Type[] previewTypes = null;
            try
            {
                assembly = Assembly.LoadFrom(filePath);
                // Any failure while loading the file or reading its exported types returns false
                // instead of throwing.
                previewTypes = assembly.GetExportedTypes().Where(p => p.GetInterfaces().Contains(typeof(IFilePreviewControl))).ToArray();
            }
            catch
            {
                return false;
            }

            foreach (Type type in previewTypes)
            {
                var descriptionAttribute = ( FilePreviewerDescriptionAttribute )Attribute.GetCustomAttribute(type, typeof(FilePreviewerDescriptionAttribute));
                // Types without the attribute, or with IgnoreInListPreviewModule set, are skipped.
                if (descriptionAttribute is not null && !descriptionAttribute.IgnoreInListPreviewModule)
                {
                    string assemblyPath = string.Empty;
                    string assemblyName = string.Empty;

                    // Example: with the running directory C:\App, the file D:\X\P.dll gives
                    // AssemblyPath "D:\X" and AssemblyName "P.dll". The file C:\App\Plugins\P.dll
                    // leaves AssemblyPath empty and gives AssemblyName "Plugins\P.dll", where the
                    // +1 drops the separator.
                    if (!filePath.StartsWith(currentAssemblyPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        assemblyPath = Path.GetDirectoryName(filePath);
                        assemblyName = Path.GetFileName(filePath);
                    }
                    else
                    {
                        assemblyName = filePath.Substring(currentAssemblyPath.Length + 1);
                    }

                    FilePreviewer filePreviewer = new FilePreviewer();
                    filePreviewer.Name = descriptionAttribute.Name;
                    filePreviewer.AssemblyPath = assemblyPath;
                    filePreviewer.AssemblyName = assemblyName;
                    filePreviewer.ErrorMessage = descriptionAttribute.ErrorMessage;
                    filePreviewer.Platform = descriptionAttribute.Platform;
                    filePreviewer.RunInCurrentProcess = descriptionAttribute.SupportExecutionInCurrentProcess;
                    // A blank extension string leaves the list empty, and otherwise
                    // ExtensionUtility splits it.
                    if (!string.IsNullOrWhiteSpace(descriptionAttribute.Extensions))
                    {
                        filePreviewer.Extensions.AddRange(ExtensionUtility.ExtractExtensionsFromString(descriptionAttribute.Extensions));
                    }

                    filePreviewersList.Add(filePreviewer);
                }
            }

            filePreviewers = filePreviewersList.ToArray();

            return true;
        }

        public FilePreviewType GetFilePreviewType()
        {
            // StandAlone is empty when the previewer runs in the current process, and otherwise
            // holds the platform name. PreviewType is always empty here.
            return new FilePreviewType
            {
                AssemblyName = this.AssemblyName,
                AssemblyPath = this.AssemblyPath,
                ErrorMessage = this.ErrorMessage,
                PreviewType = string.Empty,
                StandAlone = this.RunInCurrentProcess ? string.Empty : this.Platform.ToString()
            };
        }

        public FilePreviewType GetFilePreviewTypeByAssembly()
        {
            // Only PreviewType is set, to the assembly name, and every other field keeps its
            // default.
            return new FilePreviewType
            {
                PreviewType = AssemblyName
            };
        }
    }
}
