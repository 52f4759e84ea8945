/*
 * Holds a file type's system attributes and exposes them as typed properties. The type-based
 * constructor registers four attributes under fixed string keys, but only when the type's IsFile
 * is true. Each property looks up its key, returns null if it is missing, and otherwise casts. The
 * keys must match those that FileTypes sets through builder.Attributes.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure.Builders;

namespace SelroLia.DOCs.Model.References.Files
{
	/// <summary>
	/// Атрибуты типов файлов
	/// </summary>
	public class FileTypeAttributes : ClassObjectAttributes
	{
		internal FileTypeAttributes( FileType type )
			: base( type )
		{
			// Types whose IsFile is false get none of these attributes, so every property below
			// returns null for them.
			if ( type.IsFile )
			{
				AddAttribute( "Extension", new FileExtensionAttribute() );
				AddAttribute( "DefaultFilePreviewer", new FilePreviewerAttribute() );
				AddAttribute( "DefaultFilePreviewerType", new FilePreviewerTypeAttribute() );
				AddAttribute( "ProtectedPreview", new ProtectedPreviewAttribute() );
			}
		}

		/// <summary>
		/// This constructor registers no attributes itself.
		/// </summary>
		internal FileTypeAttributes( ClassObjectBuilder builder )
			: base( builder )
		{
		}

		/// <summary>
		/// Расширение
		/// </summary>
		public FileExtensionAttribute Extension
		{
			get
			{
				// A missing key yields null rather than an exception, for example on a non-file
				// type.
				if ( !TryGetAttribute( "Extension", out var attribute ) )
					return null;
				return (FileExtensionAttribute)attribute;
			}
		}

		/// <summary>
		/// Встроенный просмотрщик файлов по умолчанию.
		/// Используется только, если выбран просмотрщик файлов по умолчанию.
		/// </summary>
		public FilePreviewerAttribute DefaultFilePreviewer
		{
			get
			{
				if ( !TryGetAttribute( "DefaultFilePreviewer", out var attribute ) )
					return null;
				return (FilePreviewerAttribute)attribute;
			}
		}

		/// <summary>
		/// Тип встроенного просмотрщика файлов по умолчанию
		/// </summary>
		public FilePreviewerTypeAttribute DefaultFilePreviewerType
		{
			get
			{
				if ( !TryGetAttribute( "DefaultFilePreviewerType", out var attribute ) )
					return null;
				return (FilePreviewerTypeAttribute)attribute;
			}
		}

		/// <summary>
		/// Защищать просмотр
		/// </summary>
		public ProtectedPreviewAttribute ProtectedPreview
		{
			get
			{
				if ( !TryGetAttribute( "ProtectedPreview", out var attribute ) )
					return null;
				return (ProtectedPreviewAttribute)attribute;
			}
		}
	}
}
