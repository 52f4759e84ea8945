using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Files;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Security;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.DependeciesOfDocuments;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Common;


namespace SelroLia.DOCs.Model.References.Remarks.DependeciesOfRemarks
{
	/// <summary>
	/// Объект с необходимыми данными для создания/изменения/удаления связи
	/// </summary>
	internal class RequiredDependencyParameters
	{
		/// <summary>
		/// Bundles the three values that identify one versioned object of one reference. They are
		/// fixed after construction.
		/// </summary>
		internal RequiredDependencyParameters(Guid reference, Guid referenceObject, int referenceObjectVersion)
		{
			this.Reference = reference;
			// Object guid, matching the ReferenceObjectGuid field of a dependency record.
			this.ReferenceObject = referenceObject;
			// Version number, matching the ReferenceObjectVersion field.
			this.ReferenceObjectVersion = referenceObjectVersion;
		}

		/// <summary>
		/// Описатель справочника
		/// </summary>
		public Guid Reference { get; }

		/// <summary>
		/// Guid объекта справочника
		/// </summary>
		public Guid ReferenceObject { get; }
		
		/// <summary>
		/// Версия объекта справочника
		/// </summary>
		public int ReferenceObjectVersion { get; }

	}
}
