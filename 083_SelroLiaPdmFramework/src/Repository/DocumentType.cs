/*
 * An immutable document type record of description and GUID id, plus a plain list type for holding
 * several of them.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Repository
{
	public sealed class RepositoryDocumentType
	{
		private string _description;
		private Guid _id;


		/// <summary>
		/// Neither argument is checked; a null description is kept as is.
		/// </summary>
		public RepositoryDocumentType(string description, Guid id)
		{
			_description = description;
			_id = id;
		}

		public string Description
		{
			get { return _description; }
		}

		public Guid Id
		{
			get { return _id; }
		}
	}

	public class RepositoryDocumentTypeCollection : List<RepositoryDocumentType>
	{
	}


}
