using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks;

namespace SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks
{
	#region DependencyOfRemarkReferenceObject class
	/// <summary>
	/// Объект справочника Зависимости замечаний
	/// </summary>
	public class DependencyOfRemarkReferenceObject : SpecialReferenceObject<DependenciesOfRemarksReference>
	{
		/// <summary>
		/// Ключи системных описателей полей классификации справочника
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Ключ системного описателя паременетра Справочник
			/// </summary>
			public static readonly Guid ReferenceGuid = new Guid(0xC96C735A, 0x89B7, 0x41FA, 0x83, 0x35, 0x13, 0x08, 0xC6, 0xD1, 0x9D, 0x46);
			/// <summary>
			/// Ключ системного описателя параметра Guid объекта
			/// </summary>
			public static readonly Guid ReferenceObjectGuid = new Guid(0x6DC924D7, 0xE13B, 0x49B4, 0xA1, 0x72, 0xF0, 0xE2, 0x96, 0x24, 0x4A, 0x3A);
			/// <summary>
			/// Ключ системного описателя параметра Версия объекта
			/// </summary>
			public static readonly Guid ReferenceObjectVersion = new Guid(0x841260DC, 0xCD8C, 0x43D8, 0x99, 0x60, 0x43, 0x0E, 0x5F, 0xAC, 0x78, 0x42);
			/// <summary>
			/// Ключ системного описателя параметра тип
			/// </summary>
			public static readonly Guid Binary_Data = new Guid(0x402B1D15, 0x2621, 0x4DC0, 0xB0, 0x87, 0xB0, 0x85, 0x9F, 0xE5, 0x1F, 0xE9);
			/// <summary>
			/// Ключ системного описателя параметра тип
			/// </summary>
			public static readonly Guid XML_Data = new Guid(0x730CF82B, 0xEFBE, 0x4A51, 0x81, 0x95, 0xDC, 0xFD, 0xFA, 0xC4, 0x3C, 0xF2);
		}

		/// <summary>
		/// Ключи системных описателей конечных полей связей классификации справочника
		/// </summary>
		public static class RelationKeys
		{
			/// <summary>
			/// Ключ системного описателя конечного поля Связь с замечанием
			/// </summary>
			public static readonly Guid LinkToRemark = new Guid(0x903B2122, 0x1CCF, 0x4E6B, 0xB6, 0x5C, 0xCF, 0xB0, 0x1D, 0x68, 0xC6, 0xDD);
		}

		/// <summary>
		/// Created only by DependenciesOfRemarksReference.
		/// </summary>
		internal DependencyOfRemarkReferenceObject(DependenciesOfRemarksReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Типизированный описатель класса объектов справочника Зависимости замечаний
		/// </summary>
		public new DependencyOfRemarkType Class
		{
			get
			{
				// The cast holds because this reference's class tree only creates
				// DependencyOfRemarkType.
				return (DependencyOfRemarkType)base.Class;
			}
		}
		
		/// <summary>
		/// Типизированный описатель параметра ...
		/// </summary>
		public GuidParameter ReferenceGuid
		{
			get
			{
				// Guid of the reference that the dependent object belongs to.
				return (GuidParameter)this[FieldKeys.ReferenceGuid];
			}
		}

		/// <summary>
		/// Типизированный описатель параметра ...
		/// </summary>
		public GuidParameter ReferenceObjectGuid
		{
			get
			{
				// Guid of the dependent object itself. FindDependencies filters on this field.
				return (GuidParameter)this[FieldKeys.ReferenceObjectGuid];
			}
		}

		/// <summary>
		/// Типизированный описатель параметра ...
		/// </summary>
		public Int32Parameter ReferenceObjectVersion
		{
			get
			{
				// Object version stored as a 32-bit integer parameter.
				return (Int32Parameter)this[FieldKeys.ReferenceObjectVersion];
			}
		}

		/// <summary>
		/// Типизированный описатель параметра ...
		/// </summary>
		public ByteArrayParameter Binary_Data
		{
			get 
			{ 
				// Raw binary payload of the dependency. Nothing in this class reads or interprets
				// it.
				return (ByteArrayParameter)this[FieldKeys.Binary_Data]; 
			}
		}

		/// <summary>
		/// Типизированный описатель параметра ...
		/// </summary>
		public StringParameter XML_Data
		{
			get 
			{ 
				// XML payload kept as a string. Its content is not checked here.
				return (StringParameter)this[FieldKeys.XML_Data]; 
			}
		}

		/// <summary>
		/// Типизированный описатель конечного поля Связь с замечанием
		/// </summary>
		public RemarkReferenceObject LinkToRemark
		{
			get
			{
				// Null when no remark is linked. The cast requires that the linked object is a
				// remark object.
				return (RemarkReferenceObject)this.GetObject(RelationKeys.LinkToRemark);
			}
			set
			{
				// Assigning null goes to SetLinkedObject like any other value.
				this.SetLinkedObject(RelationKeys.LinkToRemark, value);
			}
		}
	}
	#endregion
}
