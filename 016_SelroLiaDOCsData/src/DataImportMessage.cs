/*
 * Import request message that extends ImportMessage with an object handle, import mode, the length
 * and text format of the data stream, per-reference import settings and a file name. What to
 * import is kept as bits in the Options flags field, which alone is serialized; the boolean
 * properties such as ImportObjects or ImportSigningParameters read and write single bits of it
 * through GetOptionValue and SetOptionValue. The members use DataMember orders from 100 upward.
 * ToString gives a short summary of mode, options and stream length.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.TextSerializers;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DataImportMessage : ImportMessage
	{
		/// <summary>
		/// Flag values are powers of two from 1 to 128 so they can be combined; bit 32 is
		/// SendImportedObjects, not an import category.
		/// </summary>
		[DataContract]
		[System.Flags]
		public enum ImportMessageOptions
		{
			[EnumMember]
			None = 0,
			[EnumMember]
			ImportStructure = 1,
			[EnumMember]
			ImportObjects = 2,
			[EnumMember]
			ImportViews = 4,
			[EnumMember]
			ImportDialogs = 8,
			[EnumMember]
			ImportAccesses = 16,
			[EnumMember]
			SendImportedObjects = 32,
			[EnumMember]
			ImportApplications = 64,
			[EnumMember]
			ImportSigningParameters = 128,
		}

		/// <summary>
		/// A native-sized integer, so its width follows the process (32 or 64 bits).
		/// </summary>
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual nint ObjectHandle
		{
			get;
			set; 
		}

		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual ImportMode Mode
		{
			get;
			set; 
		}

		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual ImportMessageOptions Options
		{
			get;
			set;
		}

		/// <summary>
		/// None of these boolean properties is a DataMember; each is carried only as its bit in
		/// Options.
		/// </summary>
		public bool ImportStructure
		{
			get { return GetOptionValue( ImportMessageOptions.ImportStructure ); }
			set { SetOptionValue( ImportMessageOptions.ImportStructure, value ); }
		}

		public bool ImportObjects
		{
			get { return GetOptionValue( ImportMessageOptions.ImportObjects ); }
			set { SetOptionValue( ImportMessageOptions.ImportObjects, value ); }
		}

		public bool ImportViews
		{
			get { return GetOptionValue( ImportMessageOptions.ImportViews ); }
			set { SetOptionValue( ImportMessageOptions.ImportViews, value ); }
		}

		public bool ImportDialogs
		{
			get { return GetOptionValue( ImportMessageOptions.ImportDialogs ); }
			set { SetOptionValue( ImportMessageOptions.ImportDialogs, value ); }
		}

		public bool ImportAccesses
		{
			get { return GetOptionValue( ImportMessageOptions.ImportAccesses ); }
			set { SetOptionValue( ImportMessageOptions.ImportAccesses, value ); }
		}

		public bool ImportApplications
		{
			get { return GetOptionValue( ImportMessageOptions.ImportApplications ); }
			set { SetOptionValue( ImportMessageOptions.ImportApplications, value ); }
		}

		public bool SendImportedObjects
		{
			get { return GetOptionValue( ImportMessageOptions.SendImportedObjects ); }
			set { SetOptionValue( ImportMessageOptions.SendImportedObjects, value ); }
		}

		public bool ImportSigningParameters
		{
			get { return GetOptionValue( ImportMessageOptions.ImportSigningParameters ); }
			set { SetOptionValue( ImportMessageOptions.ImportSigningParameters, value ); }
		}

		/// <summary>
		/// A zero length is omitted when serialized, because EmitDefaultValue is false.
		/// </summary>
		[DataMember( Order = 103, EmitDefaultValue = false )]
		public virtual long StreamLength
		{
			get;
			set;
		}

		[DataMember( Order = 104, EmitDefaultValue = false )]
		public virtual TextFormats DataFormat
		{
			get; set;
		}

		[DataMember( Order = 105, EmitDefaultValue = false )]
		public virtual ImportDataReferenceSettings[] ReferenceSettings
		{
			get;
			set;
		}

		[DataMember( Order = 106, EmitDefaultValue = false )]
		public virtual string DdxFileName
		{
			get;
			set;
		}

		/// <summary>
		/// True only when all bits of the option are present; with Options = ImportStructure |
		/// ImportObjects (3), asking for ImportViews (4) gives 3 &amp; 4 = 0, so false.
		/// </summary>
		private bool GetOptionValue( ImportMessageOptions option )
		{
			return ( Options & option ) == option;
		}

		/// <summary>
		/// Sets or clears just the given bit; clearing ImportStructure on 3 leaves 2
		/// (ImportObjects) untouched.
		/// </summary>
		private void SetOptionValue( ImportMessageOptions option, bool value )
		{
			if ( value )
			{
				Options |= option;
			}
			else
			{
				Options &= ~option;
			}
		}

		/// <summary>
		/// The doubled braces print as literal braces, and a [Flags] enum prints its set names, so
		/// Options = 3 with StreamLength = 1024 shows Options=[ImportStructure, ImportObjects];
		/// StreamLength=1024.
		/// </summary>
		public override string ToString()
		{
			return string.Format( "ImportMessage{{Mode={0}; Options=[{1}]; StreamLength={2}}}", Mode, Options, StreamLength );
		}
	}
}
