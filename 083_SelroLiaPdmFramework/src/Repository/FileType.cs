/*
 * Describes file types by a description and an extension list. RepositoryFileType adds a GUID id.
 * RepositoryFileTypeCollection gathers all extensions or finds the types that use a given
 * extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.PdmFramework.Repository
{
	public class FileTypeDescription
	{
		public string Description { get; private set; }
		public List<string> Extensions { get; private set; }


		/// <summary>
		/// Keeps the caller's list itself, so later edits to that list show through Extensions.
		/// </summary>
		public FileTypeDescription(string description, List<string> extensions)
		{
			Description = description;
			Extensions = extensions;
		}

		public FileTypeDescription(string description)
			: this(description, new List<string>())
		{
		}

		/// <summary>
		/// Wraps the single extension in a new one-item list.
		/// </summary>
		public FileTypeDescription(string description, string ext)
			: this(description, new List<string>(new string[] { ext }))
		{
		}
	}

	public sealed class RepositoryFileType : FileTypeDescription
	{
		public Guid Id { get; private set; }

		public RepositoryFileType(string description, Guid id, List<string> extensions)
			: base(description, extensions)
		{
			this.Id = id;
		}

		public RepositoryFileType(string description, Guid id)
			: this(description, id, new List<string>())
		{
		}
	}

	public class RepositoryFileTypeCollection : List<RepositoryFileType>
	{
		/// <summary>
		/// Concatenates every type's extensions in collection order without removing duplicates;
		/// types with [.a, .b] and [.b] give [.a, .b, .b].
		/// </summary>
		public List<string> GetExtensionsList()
		{
			var list = new List<string>();
			foreach (var item in this)
			{
				list.AddRange(item.Extensions);
			}
			return list;
		}

		/// <summary>
		/// Compares ext to each stored extension ordinally, ignoring case, so .STP matches .stp but
		/// stp does not match .stp; gives an empty collection when nothing matches.
		/// </summary>
		public RepositoryFileTypeCollection GetTypesByExt(string ext)
		{
			var list = new RepositoryFileTypeCollection();
			foreach (var item in this)
			{
				if (item.Extensions.Any(o => string.Compare(o, ext, StringComparison.OrdinalIgnoreCase) == 0))
				{
					list.Add(item);
				}
			}
			return list;
		}
	}


}
