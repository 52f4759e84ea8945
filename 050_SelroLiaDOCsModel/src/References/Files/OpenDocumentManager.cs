/*
 * Hands an OpenDocumentContext from a writer to a later reader through XML files in the
 * "OpenDocumentContexts" temp folder. A context is stored under either a file key or a
 * reference-object GUID, and the two are combined into a hashed file name. Reading with the same
 * key loads the file and then deletes it, so each written context is consumed once. Clear removes
 * the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.References.Files
{
	public class OpenDocumentManager
	{
		/// <summary>
		/// Plain concatenation works because GetTempPath returns a path that ends with a directory
		/// separator.
		/// </summary>
		static readonly string _folder = Path.GetTempPath() + "OpenDocumentContexts";
		public void Write( String fileKey, OpenDocumentContext context )
		{
			var file = CalculatePath( fileKey, Guid.Empty );
			WriteTo( file, context );
		}

		public void Write( Guid referenceObjectKey, OpenDocumentContext context )
		{
			var file = CalculatePath( string.Empty, referenceObjectKey );
			WriteTo( file, context );
		}

		/// <summary>
		/// Serializes using the context's runtime type, round-trips the result through an
		/// XmlDocument, and saves it. An existing file for the same key is overwritten.
		/// </summary>
		private void WriteTo( String path, OpenDocumentContext context )
		{
			if( !Directory.Exists( _folder ) )
				Directory.CreateDirectory( _folder );

			var doc = new XmlDocument();
			var serializer = new XmlSerializer( context.GetType() );
			using( var ms = new MemoryStream() )
			{
				serializer.Serialize( ms, context );
				ms.Position = 0;
				doc.Load( ms );
				doc.Save( path );
			}
		}

		public OpenDocumentContext Read( String fileKey )
		{
			return Read( fileKey, Guid.Empty );
		}

		public OpenDocumentContext Read( Guid referenceObjectKey )
		{
			return Read( String.Empty, referenceObjectKey );
		}

		public static void Clear()
		{
			if( Directory.Exists( _folder ) )
				Directory.Delete( _folder, true );
		}

		/// <summary>
		/// Returns null when nothing was written for the key. DTDs are prohibited and no resolver
		/// is set while parsing. The file is deleted only after deserialization succeeds, so a
		/// failed parse leaves it in place.
		/// </summary>
		private OpenDocumentContext Read( String file, Guid referenceObject )
		{
			var path = CalculatePath( file, referenceObject );
			if( !File.Exists( path ) )
				return null;

			var doc = new XmlDocument { XmlResolver = null };
			doc.Load( path );
			using( var sr = new StringReader( doc.OuterXml ) )
			{
				var serializer = new XmlSerializer( typeof( OpenDocumentContext ) );
				using( var xmlReader = new XmlTextReader( sr ) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null } )
				{
					var context = (OpenDocumentContext)serializer.Deserialize( xmlReader );
					File.Delete( path );
					return context;
				}
			}
		}

		private String CalculatePath( String file, Guid referenceObject )
		{
			file = file ?? string.Empty;

			// The key and the GUID text are concatenated before hashing. A file-key write
			// therefore hashes, for example, "abc" followed by
			// "00000000-0000-0000-0000-000000000000", and Read("abc") rebuilds the same string.
			var hashName = ( file + referenceObject.ToString() ).GetHashCode().ToString();
			var result = Path.Combine( _folder, hashName );

			return result;

		}
	}

	[Serializable]
	public class OpenDocumentContext
	{
		public Int32 Reference { get; set; }
		public Guid ReferenceObject { get; set; }
		public Guid HierarchyLink { get; set; }
		public List<AdditionalReferenceObject> AdditionalReferenceObjects { get; set; }
		public String StructureConfiguration { get; set; }
		public String MainFileTypeInStructure { get; set; }
		public Boolean IsLaunchedPdm { get; set; }
		public Boolean IsSpecialConfigurationSettings { get; set; }
		public Boolean IsVirtualAssembly { get; set; }
		public Guid ReferenceObjectInstance { get; set; }
		public WorkSessionParameters WorkSessionParameters { get; set; }
	}

	[Serializable]
	public class AdditionalReferenceObject
	{
		public Guid ReferenceObject { get; set; }
		public Guid HierarchyLink { get; set; }
	}

	[Serializable]
	public class WorkSessionParameters
	{
		public Guid WorkSessionObject { get; set; }
		/// <summary>
		/// Elements missing from the XML keep these initializer values: UnloadWorkObjects false and
		/// LoadFiles true.
		/// </summary>
		public Boolean UnloadWorkObjects { get; set; } = false;
		public Guid LoadByDataModel { get; set; }
		public Boolean LoadFiles { get; set; } = true;
	}
}
