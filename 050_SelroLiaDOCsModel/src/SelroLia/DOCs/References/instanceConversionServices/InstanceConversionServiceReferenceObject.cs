/*
 * One entry of the instance conversion services reference. It exposes a name, a client text, a
 * comment and two Boolean flags as typed parameter objects looked up by FieldKeys Guids. Callers
 * read or change values through the returned parameters, since the class keeps no fields of its
 * own.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.instanceConversionServices
{
	public class InstanceConversionServiceReferenceObject : SpecialReferenceObject<InstanceConversionServicesReference>
	{
		internal InstanceConversionServiceReferenceObject( InstanceConversionServicesReference reference ) : base( reference )
		{
		}

		#region Свойства

		public InstanceConversionServicesType Class
		{
			get { return ( InstanceConversionServicesType )base.Class; }
		}


		/// <summary>
		/// Each property returns the parameter object rather than its value, so a caller can read
		/// or assign Value on it. The cast throws InvalidCastException if the parameter under the
		/// key has another type.
		/// </summary>
		public StringParameter Name
		{
			get { return ( StringParameter )this[ FieldKeys.Name ]; }
		}
		
		public StringParameter ClientSelroLiaDOCs
		{
			get { return ( StringParameter )this[ FieldKeys.ClientSelroLiaDOCs ]; }
		}
		
		public BooleanParameter CreateFileVersion
		{
			get { return ( BooleanParameter )this[ FieldKeys.CreateFileVersion ]; }
		}
		
		public BooleanParameter StopService
		{
			get { return ( BooleanParameter )this[ FieldKeys.StopService ]; }
		}
		
		public StringParameter Comment
		{
			get { return ( StringParameter )this[ FieldKeys.Comment ]; }
		}
		

		#endregion

        #region Вложенные типы

        /// <summary>
        /// Static class of parameter Guids. Each property above passes exactly one of them to the
        /// indexer.
        /// </summary>
        public static class FieldKeys
        {
            public static readonly Guid Name = new Guid(0x4e773502, 0xa337, 0x405f, 0x9b, 0x1f, 0xc0, 0xd1, 0x5c, 0xbf, 0x7d, 0x72);
            public static readonly Guid ClientSelroLiaDOCs = new Guid(0xa97c6330, 0xb54f, 0x4830, 0xb8, 0x1a, 0x2c, 0x3f, 0x23, 0x85, 0x88, 0x75);
            public static readonly Guid CreateFileVersion = new Guid(0xab15f947, 0x70cf, 0x47b4, 0x88, 0xb1, 0x86, 0x79, 0x7f, 0xa1, 0xcd, 0x81);
            public static readonly Guid StopService = new Guid(0xfd097a14, 0x334c, 0x49e3, 0xb8, 0x8e, 0xf2, 0x73, 0xf4, 0xff, 0x41, 0x59);
            public static readonly Guid Comment = new Guid(0xe7e2e722, 0x9c9c, 0x4ee1, 0x91, 0x67, 0x42, 0x5c, 0xe6, 0x6d, 0x72, 0x1e);
        }

        #endregion
    }
}
