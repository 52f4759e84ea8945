/*
 * Serializable description of what to export from one reference, named by ReferenceId. Each member
 * lists a selected subset of one kind of content (classes, parameters, links, views, accesses,
 * prototypes and more); ObjectLists nests further settings of this same type. IsFull reports
 * whether no subset has been given at all.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ExportDataReferenceSettings
	{
		public ExportDataReferenceSettings( int referenceId )
		{
			ReferenceId = referenceId;
		}

		[DataMember( Order = 1, EmitDefaultValue = false )]
		public virtual int ReferenceId
		{
			get;
			set;
		}

		[DataMember( Order = 2, EmitDefaultValue = false )]
		public virtual ParameterGroupProperties[] Properties
		{
			get;
			set;
		}

		[DataMember( Order = 3, EmitDefaultValue = false )]
		public virtual ExportClassSettings[] Classes
		{
			get;
			set;
		}

		[DataMember( Order = 4, EmitDefaultValue = false )]
		public virtual ExportParameterSettings[] Parameters
		{
			get;
			set;
		}

		[DataMember( Order = 5, EmitDefaultValue = false )]
		public virtual ExportLinkSettings[] Links
		{
			get;
			set;
		}

		/// <summary>
		/// Holds nested settings of this same type, so a tree of settings can be built.
		/// </summary>
		[DataMember( Order = 6, EmitDefaultValue = false )]
		public virtual ExportDataReferenceSettings[] ObjectLists
		{
			get;
			set;
		}

		[DataMember( Order = 7, EmitDefaultValue = false )]
		public virtual ExportDialogGroupSettings[] DialogGroups
		{
			get;
			set;
		}

		[DataMember( Order = 8, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> Events
		{
			get;
			set;
		}

		[DataMember( Order = 9, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> EventHandlers
		{
			get;
			set;
		}

		[DataMember( Order = 10, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<Guid> Views
		{
			get;
			set;
		}

		[DataMember( Order = 11, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<Guid> SignatureTypes
		{
			get;
			set;
		}

		[DataMember( Order = 12, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> Accesses
		{
			get;
			set;
		}

		[DataMember( Order = 13, EmitDefaultValue = false )]
		public virtual ExportParameterGroupSettings[] ParameterGroups
		{
			get;
			set;
		}

		[DataMember( Order = 14, EmitDefaultValue = false )]
		public virtual ExportSchemeSettings[] Scheme
		{
			get;
			set;
		}

		[DataMember( Order = 15, EmitDefaultValue = false )]
		public virtual IReadOnlyCollection<int> Prototypes
		{
			get;
			set;
		}

		/// <summary>
		/// True only when all 13 checked members are null; an empty array or collection counts as
		/// given and makes the result false. Events and ReferenceId are not part of the check, so
		/// settings with only Events filled still report true.
		/// </summary>
		public bool IsFull()
		{
			return
				Classes == null &&
				Parameters == null &&
				Links == null &&
				ObjectLists == null &&
				Properties == null &&
				DialogGroups == null &&
				EventHandlers == null &&
				Views == null &&
				SignatureTypes == null &&
				Accesses == null &&
				ParameterGroups == null &&
				Scheme == null &&
				Prototypes == null;
		}
	}
}
