/*
 * One record of macro run history. It exposes start and end time, a duration, user, host, error
 * text, entry point and a link to the Macro that ran. Unlike the filter objects, its properties
 * read and write parameter values directly. Each one casts the indexer's result to the typed
 * parameter and uses its Value.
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
using SelroLia.DOCs.Model.Processes;

namespace SelroLia.DOCs.References.MacroRunHistory
{
	public class MacroRunHistoryReferenceObject : SpecialReferenceObject<MacroRunHistoryReference>
	{
		internal MacroRunHistoryReferenceObject( MacroRunHistoryReference reference ) : base( reference )
		{
		}

		#region Свойства

		public MacroRunHistoryType Class
		{
			get { return ( MacroRunHistoryType )base.Class; }
		}

		/// <summary>
		/// Both getter and setter look the parameter up by FieldKeys.StartTime on every call. The
		/// cast throws InvalidCastException if the parameter under that key has another type.
		/// </summary>
		public DateTime StartTime
		{
			get { return (( DateTimeParameter )this[ FieldKeys.StartTime ]).Value; }
			set { (( DateTimeParameter )this[ FieldKeys.StartTime ]).Value = value; }
		}
		
		public DateTime EndTime
		{
			get { return (( DateTimeParameter )this[ FieldKeys.EndTime ]).Value; }
			set { (( DateTimeParameter )this[ FieldKeys.EndTime ]).Value = value; }
		}
		
		/// <summary>
		/// Stored as its own Int64 and not computed from StartTime and EndTime here, so whoever
		/// fills the record must set it.
		/// </summary>
		public Int64 Duration
		{
			get { return (( Int64Parameter )this[ FieldKeys.Duration ]).Value; }
			set { (( Int64Parameter )this[ FieldKeys.Duration ]).Value = value; }
		}
		
		public String User
		{
			get { return (( StringParameter )this[ FieldKeys.User ]).Value; }
			set { (( StringParameter )this[ FieldKeys.User ]).Value = value; }
		}
		
		public String Host
		{
			get { return (( StringParameter )this[ FieldKeys.Host ]).Value; }
			set { (( StringParameter )this[ FieldKeys.Host ]).Value = value; }
		}
		
		/// <summary>
		/// Read and written like the other string fields. Nothing here ties a non-empty value to a
		/// failed run.
		/// </summary>
		public String ErrorText
		{
			get { return (( StringParameter )this[ FieldKeys.ErrorText ]).Value; }
			set { (( StringParameter )this[ FieldKeys.ErrorText ]).Value = value; }
		}
		
		public String EntryPoint
		{
			get { return (( StringParameter )this[ FieldKeys.EntryPoint ]).Value; }
			set { (( StringParameter )this[ FieldKeys.EntryPoint ]).Value = value; }
		}
		
		/// <summary>
		/// The getter reads the object linked through MacroRunHistoryToMacroLnk, and the as cast
		/// yields null for a linked object that is not a Macro. The setter replaces that link.
		/// </summary>
		public Macro Macro
		{
			get { return GetObject( RelationKeys.MacroRunHistoryToMacroLnk ) as Macro; }
			set { SetLinkedObject( RelationKeys.MacroRunHistoryToMacroLnk, value ); }
		}
		

		#endregion

        #region Вложенные типы

        /// <summary>
        /// Guids naming each stored parameter. Each property must stay paired with its key, because
        /// the indexer looks parameters up by these values.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid StartTime = new Guid(0x77e75a20, 0xde50, 0x4212, 0x98, 0x2a, 0xf5, 0x02, 0x51, 0x17, 0x00, 0x3b);
            public static readonly Guid EndTime = new Guid(0x9799382c, 0x843b, 0x44dd, 0xaf, 0x51, 0x11, 0x79, 0xd3, 0x37, 0xee, 0xfc);
            public static readonly Guid Duration = new Guid(0xd69b93d4, 0x50b0, 0x4bc6, 0xa5, 0x51, 0xb3, 0xd6, 0x82, 0x4d, 0xc0, 0x55);
            public static readonly Guid User = new Guid(0x0509719f, 0x2758, 0x43aa, 0xab, 0x1f, 0xde, 0xde, 0x7a, 0xfc, 0x13, 0x4a);
            public static readonly Guid Host = new Guid(0x1afceecc, 0x267b, 0x48cf, 0x85, 0xd4, 0x78, 0x55, 0xb4, 0x77, 0x4b, 0xfc);
            public static readonly Guid ErrorText = new Guid(0xe1d1718c, 0xbdaf, 0x4d56, 0x91, 0x06, 0x69, 0x24, 0x72, 0xc7, 0xa1, 0x07);
            public static readonly Guid EntryPoint = new Guid(0xd86287f0, 0x694c, 0x4dd8, 0x9a, 0xe5, 0x2a, 0xe9, 0xb7, 0x15, 0xa3, 0x55);
        }
        /// <summary>
        /// Guid of the link relation from a record to its macro.
        /// </summary>
        public class RelationKeys
        {
            public static readonly Guid MacroRunHistoryToMacroLnk = new Guid(0x1df25bbd, 0x1ed5, 0x4c39, 0x88, 0x84, 0xb4, 0x05, 0x54, 0xd3, 0xc0, 0xe8);
        }

        #endregion
    }
}
