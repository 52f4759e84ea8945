/*
 * Describes one kind of file or folder in the class model. Its extension, protected-preview flag
 * and default previewer come from attributes, while per-user overrides of the previewer Guid and
 * previewer type live in the current user's registry, under the client configuration's key, in a
 * value named after this type's Guid. Name swaps a generated "file with extension" caption for the
 * shell's description. Icons are fixed images for folders and containers; other types on Windows
 * use a shell icon looked up by extension.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using SelroLia.DOCs.Common.Helpers;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.ShellExtension;

namespace SelroLia.DOCs.Model.References.Files
{
	using Resources = SelroLia.DOCs.Resources;
	public class FileType : ClassObject
	{
		#region Поля

		/// <summary>
		/// Caches the computed Name; null means not yet computed, and once set it is reused for the
		/// life of the instance.
		/// </summary>
		private string _name = null;

		#endregion Поля

		#region Константы

		public const string ExtensionAttributeName = "Extension";
		public const string DefaultFilePreviewerAttributeName = "DefaultFilePreviewer";
		public const string DefaultFilePreviewerTypeAttributeName = "DefaultFilePreviewerType";
		public const string ProtectedPreview = "ProtectedPreview";

		#endregion Константы

		#region Вложенные типы

		internal static class CustomFilePreviewerUtility
		{
			/// <summary>
			/// Needs a non-null client configuration, so callers check IsClient before building
			/// this path.
			/// </summary>
			private static string GetRootKey( ServerConnection connection )
			{
				return connection.CurrentConfiguration.AsClientConfiguration.RegistryKey + @"\CustomFilePreviewers";
			}

			private static Boolean IsClient( ServerConnection connection )
			{
				return connection.CurrentConfiguration.AsClientConfiguration != null;
			}

			/// <summary>
			/// Returns Guid.Empty when there is no client configuration, when the subkey or value
			/// is missing, or when the stored text does not parse as a Guid; only an empty typeGuid
			/// throws.
			/// </summary>
			public static Guid GetCustomFilePreviewerGuid( ServerConnection connection, Guid typeGuid )
			{
				if( typeGuid == Guid.Empty )
					throw new ArgumentException( nameof( typeGuid ) );

				if( !IsClient( connection ) )
					return Guid.Empty;

				// The client check comes first, so a non-client connection returns Guid.Empty even
				// on a non-Windows OS instead of throwing.
				if( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					throw new NotSupportedException(); // Требует версии InteropServices, идентифицирующей ОС как Windows

				using( var key = Registry.CurrentUser.OpenSubKey( GetRootKey( connection ) ) )
				{
					if( key == null )
						return Guid.Empty;

					var value = (string)key.GetValue( typeGuid.ToString(), "" );

					if( !String.IsNullOrEmpty( value ) )
					{
						Guid guid;

						if( Guid.TryParse( value, out guid ) )
							return guid;
					}
				}

				return Guid.Empty;
			}

			/// <summary>
			/// CreateSubKey makes the subkey if it is absent; passing Guid.Empty removes the
			/// override, and DeleteValue with false does not throw when the value is already
			/// missing.
			/// </summary>
			public static void SetCustomFilePreviewerGuid( ServerConnection connection, Guid typeGuid, Guid customFilePreviewerGuid )
			{
				if( typeGuid == Guid.Empty )
					throw new ArgumentException( nameof( typeGuid ) );

				if( !IsClient( connection ) )
					return;

				if( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					throw new NotSupportedException(); // Требует версии InteropServices, идентифицирующей ОС как Windows

				using( var key = Registry.CurrentUser.CreateSubKey( GetRootKey( connection ) ) )
				{
					if( customFilePreviewerGuid == Guid.Empty )
						key.DeleteValue( typeGuid.ToString(), false );
					else
						key.SetValue( typeGuid.ToString(), customFilePreviewerGuid.ToString(), RegistryValueKind.String );
				}
			}
		}

		/// <summary>
		/// Stores the previewer type override as the enum member's name in a sibling subkey, keyed
		/// the same way by the type's Guid.
		/// </summary>
		internal static class CustomFilePreviewerTypeUtility
		{
			/// <summary>
			/// Like CustomFilePreviewerUtility, these methods treat a non-client configuration as
			/// "not set"; GetRootKey itself needs a client configuration.
			/// </summary>
			private static string GetRootKey( ServerConnection connection )
			{
				return connection.CurrentConfiguration.AsClientConfiguration.RegistryKey + @"\CustomFilePreviewerTypes";
			}

			public static FilePreviewerTypes GetCustomFilePreviewerType( ServerConnection connection, Guid typeGuid )
			{
				if( typeGuid == Guid.Empty )
					throw new ArgumentException( nameof( typeGuid ) );

				if( connection.CurrentConfiguration.AsClientConfiguration == null )
					return FilePreviewerTypes.NotSet;

				if( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					throw new NotSupportedException(); // Требует версии InteropServices, идентифицирующей ОС как Windows

				using( var key = Registry.CurrentUser.OpenSubKey( GetRootKey( connection ) ) )
				{
					if( key == null )
						return FilePreviewerTypes.NotSet;

					var value = (string)key.GetValue( typeGuid.ToString(), string.Empty );

					if( !string.IsNullOrEmpty( value ) )
					{
						// Enum.TryParse is case-sensitive here, so "ExternalProgram" gives
						// ExternalProgram while "externalprogram" falls through to NotSet; a
						// numeric string such as "1" also parses, giving ExternalProgram.
						if( Enum.TryParse<FilePreviewerTypes>( value, out var result ) )
							return result;
					}

					return FilePreviewerTypes.NotSet;
				}
			}

			public static void SetCustomFilePreviewerType( ServerConnection connection, Guid typeGuid, FilePreviewerTypes tool )
			{
				if( typeGuid == Guid.Empty )
					throw new ArgumentException( nameof( typeGuid ) );

				if( connection.CurrentConfiguration.AsClientConfiguration == null )
					return;

				if( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					throw new NotSupportedException(); // Требует версии InteropServices, идентифицирующей ОС как Windows

				using( var key = Registry.CurrentUser.CreateSubKey( GetRootKey( connection ) ) )
				{
					// Deleting rather than storing "NotSet" makes a later read take the
					// missing-value path and still return NotSet.
					if( tool == FilePreviewerTypes.NotSet )
						key.DeleteValue( typeGuid.ToString(), false );
					else
						key.SetValue( typeGuid.ToString(), tool.ToString(), RegistryValueKind.String );
				}
			}
		}

		/// <summary>
		/// NotSet is the first member, so it has value 0 and is the enum's default.
		/// </summary>
		public enum FilePreviewerTypes
		{
			NotSet,
			ExternalProgram,
			FilePreviewMDIWindow,
		}

		#endregion Вложенные типы

		internal FileType( FileTypes owner )
			: base( owner )
		{

		}

		#region Свойства

		/// <summary>
		/// Example: with Extension "pdf", the base name is compared with FileNameWithExtension
		/// formatted with "PDF"; on a match it is replaced by the shell description of "pdf" when
		/// that is non-empty, otherwise the base name is kept.
		/// </summary>
		public override string Name
		{
			get
			{
				if( _name == null )
				{
					_name = base.Name;

					if( !String.IsNullOrEmpty( Extension ) && _name == String.Format( Resources.Strings.Texts.FileNameWithExtension, Extension.ToUpper() ) )
					{
						string description = FileExtensionHelper.GetDescription( Extension );

						if( !String.IsNullOrEmpty( description ) )
							_name = description;
					}
				}

				return _name;
			}
		}

		public new FileTypes Classes => (FileTypes)base.Classes;

		public Boolean IsFolder => IsInherit( FileTypes.Keys.Folder );

		public Boolean IsFile => IsInherit( FileTypes.Keys.File );

		public Boolean IsFileContainer => IsInherit( FileTypes.Keys.FileContainer );

		public Boolean IsGRBFile => IsInherit( FileTypes.Keys.GRBFile );

		/// <summary>
		/// Only folder types can hold children, and then only if the base class also allows it.
		/// </summary>
		public override Boolean CanContainChildren => IsFolder && base.CanContainChildren;

		public new FileTypeAttributes Attributes => (FileTypeAttributes)base.Attributes;

		public String Extension => Attributes.GetValue<String>( ExtensionAttributeName );

		/// <summary>
		/// True only for file types whose ProtectedPreview attribute is true.
		/// </summary>
		public Boolean SupportsProtectedPreview => IsFile && Attributes.GetValue<Boolean>( ProtectedPreview );

		/// <summary>
		/// Folder is checked before container. The result is cached through _iconHolder. If the
		/// shell lookup throws, base.Icon is returned without being cached, so the next access
		/// tries the shell again. On other platforms a plain file type leaves the holder as it was.
		/// </summary>
		public override IconImage Icon
		{
			get
			{
				if( !_iconHolder.IsLoaded )
				{
					if( IsFolder )
					{
						_iconHolder.Icon = IconImage.Get( "FolderClosed_small" );
					}
					else if( IsFileContainer )
					{
						_iconHolder.Icon = IconImage.Get( "MailRules" );
					}
					else if( RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
					{
						try
						{
							// A null Extension is passed as an empty string.
							_iconHolder.Icon = ( (IconImage)ShellIconExtensions.CombiningMultipleFormatsIconByExtension( Extension ?? String.Empty ) );
						}
						catch
						{
							return base.Icon;
						}
					}
				}

				return _iconHolder.Icon;
			}
		}

		public Guid DefaultFilePreviewerGuid => Attributes.GetValue<Guid>( DefaultFilePreviewerAttributeName );

		/// <summary>
		/// Not cached: each get reads the registry and each set writes it, using this object's Guid
		/// as the value name; assigning Guid.Empty clears the override.
		/// </summary>
		public Guid CustomFilePreviewerGuid
		{
			get => CustomFilePreviewerUtility.GetCustomFilePreviewerGuid( MainGroup.Connection, Guid );
			set => CustomFilePreviewerUtility.SetCustomFilePreviewerGuid( MainGroup.Connection, Guid, value );
		}

		public FilePreviewerTypes DefaultFilePreviewerType => Attributes.GetValue<FilePreviewerTypes>( DefaultFilePreviewerTypeAttributeName );

		/// <summary>
		/// Behaves like CustomFilePreviewerGuid, with NotSet playing the role of Guid.Empty.
		/// </summary>
		public FilePreviewerTypes CustomFilePreviewerType
		{
			get => CustomFilePreviewerTypeUtility.GetCustomFilePreviewerType( MainGroup.Connection, Guid );
			set => CustomFilePreviewerTypeUtility.SetCustomFilePreviewerType( MainGroup.Connection, Guid, value );
		}

		#endregion Свойства

		/// <summary>
		/// Follows the same order and caching as Icon. The shell lookup runs synchronously, and
		/// only the fallback awaits base.GetIconAsync, with ConfigureAwait(false).
		/// </summary>
		public override async ValueTask<IconImage> GetIconAsync( CancellationToken token = default )
		{
			if( !_iconHolder.IsLoaded )
			{
				if( IsFolder )
				{
					_iconHolder.Icon = IconImage.Get( "FolderClosed_small" );
				}
				else if( IsFileContainer )
				{
					_iconHolder.Icon = IconImage.Get( "MailRules" );
				}
				else if( RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
				{
					try
					{
						_iconHolder.Icon = ( (IconImage)ShellIconExtensions.CombiningMultipleFormatsIconByExtension( Extension ?? String.Empty ) );
					}
					catch
					{
						return await base.GetIconAsync( token ).ConfigureAwait( false );
					}
				}
			}

			return _iconHolder.Icon;
		}
	}
}
