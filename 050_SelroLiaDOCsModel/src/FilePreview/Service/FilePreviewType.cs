/*
 * Describes which previewer handles a file extension and which process bitness it runs in. It is
 * XML-serializable; the ignored properties and private fields hold runtime state that is not
 * serialized. GetUsedStandAlone picks a bitness lazily from StandAlone and the current process,
 * and ChangeUsedStandAlone switches to the other bitness after a failure, marking the failed one
 * invalid. Equality compares only the extension, preview type, assembly fields and StandAlone.
 */
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
	[XmlRoot( ElementName = "FilePreviewType", Namespace = "", IsNullable = false )]
    public class FilePreviewType : System.IEquatable<FilePreviewType>
	{
		/// <summary>
		/// Bitness chosen for this run, "x32" or "x64" when StandAlone is "AnyCPU"; null until
		/// GetUsedStandAlone is first called.
		/// </summary>
		private string _usedStandAlone;
		private bool _x32NotValid, _x64NotValid;

		/// <summary>
		/// Parameterless constructor needed by XmlSerializer to create instances during
		/// deserialization.
		/// </summary>
		public FilePreviewType()
		{
		}

		public FilePreviewType( string extension, string type )
		{
			this.Extension = extension;
			this.PreviewType = type;
			this.AssemblyPath = string.Empty;
			this.AssemblyName = string.Empty;
			this.StandAlone = string.Empty;
		}

        public FilePreviewType( string extension, string type, string path, string name, string standAlone, string errorMessage )
		{
			this.Extension = extension;
			this.PreviewType = type;
			this.AssemblyPath = path;
			this.AssemblyName = name;
			this.StandAlone = standAlone;
		    // An empty errorMessage is replaced by the resource message followed by the assembly
		    // name; a null errorMessage throws on Length.
		    this.ErrorMessage = errorMessage.Length == 0 ? SelroLia.DOCs.Resources.Strings.Messages.FilePreviewLoadingError + name : errorMessage;
		}

        [XmlElement(IsNullable = false)]
        public string Extension { get; set; }

        [XmlElement( IsNullable = false )]
		public string PreviewType { get; set; }

        [XmlElement(IsNullable = false)]
        public string PreviewKey { get; set; }

        [XmlElement( IsNullable = false )]
		public string AssemblyPath { get; set; }

        [XmlElement( IsNullable = false )]
		public string AssemblyName { get; set; }

        [XmlElement( IsNullable = false )]
		public string StandAlone { get; set; }

        [XmlElement( IsNullable = false )]
		public string ErrorMessage { get; set; }

		[XmlIgnore]
        public bool IsAnyCPU => StandAlone == "AnyCPU";
        [XmlIgnore]
		public bool IsValidStandAlone => !_x32NotValid || !_x64NotValid;

        [XmlIgnore]
		public bool NeedChangeStandAlone { get; private set; }

		public bool IsStandalone => !string.IsNullOrEmpty( StandAlone );

        public string GetUsedStandAlone()
		{
			// Caches the first answer, so later calls return the same bitness until
			// ChangeUsedStandAlone replaces it.
			return _usedStandAlone ?? (_usedStandAlone = GetCurrentStandAlone());
		}

		/// <summary>
		/// Switches the used bitness after a failure. If none was chosen yet, nothing changes and
		/// NeedChangeStandAlone is false. Trace for AnyCPU in a 64-bit process: the first call
		/// marks x64 not valid, switches to "x32" and sets NeedChangeStandAlone; a second call
		/// marks x32 not valid, finds x64 already not valid, clears NeedChangeStandAlone and leaves
		/// IsValidStandAlone false.
		/// </summary>
		public void ChangeUsedStandAlone()
		{
			if ( _usedStandAlone == null )
			{
				NeedChangeStandAlone = false;
				return;
			}

			NeedChangeStandAlone = true;

			if ( _usedStandAlone == "x32" )
			{
				_x32NotValid = true;
				if ( _x64NotValid )
				{
					NeedChangeStandAlone = false;
					return;
				}

				_usedStandAlone = "x64";
			}
			else
			{
				_x64NotValid = true;
				_usedStandAlone = "x32";
			}
		}

		private string GetCurrentStandAlone()
		{
			if ( !this.IsAnyCPU )
				return StandAlone;

			// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
			return System.IntPtr.Size == 4 ? "x32" : "x64";
		}

        public bool Equals(FilePreviewType other)
        {
            return other != null &&
                   Extension == other.Extension &&
                   PreviewType == other.PreviewType &&
                   AssemblyPath == other.AssemblyPath &&
                   AssemblyName == other.AssemblyName &&
                   StandAlone == other.StandAlone;
        }
    }
}
