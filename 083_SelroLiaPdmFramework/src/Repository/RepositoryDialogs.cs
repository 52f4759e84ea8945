/*
 * Parameter and result holders for an add dialog, and plain list types for repository items and
 * working copies.
 */
using System;
using System.Collections.Generic;
using SelroLia.PdmFramework.Nomenclature;

namespace SelroLia.PdmFramework.Repository
{
	public sealed class AddDialogResult
	{
		/// <summary>
		/// The null assignments match the defaults; Recursive stays false.
		/// </summary>
		public AddDialogResult()
		{
			Folder = null;
			Name = null;
			Tag = null;
		}

		public IRepositoryFolder Folder { get; set; }

		public string Name { get; set; }

		public bool Recursive { get; set; }

		public object Tag { get; set; }
	}

	public sealed class AddDialogParameters
	{
		/// <summary>
		/// Extensions is the only property given a value: an empty list that callers fill in place,
		/// because its setter is private.
		/// </summary>
		public AddDialogParameters()
		{
			Folder = null;
			Name = null;
			ShowRecursive = false;
			Path = null;
			Extensions = new List<string>();
		}

		public IRepositoryFolder Folder { get; set; }

		public string Name { get; set; }

		public bool ShowRecursive { get; set; }

		public AbsolutePath Path { get; set; }

		public List<string> Extensions { get; private set; }

		/// <summary>
		/// Separate from the Extensions list; nothing here keeps the two in step.
		/// </summary>
		public string Extension { get; set; }

		/// <summary>
		/// Name-producing delegate; null unless assigned.
		/// </summary>
		public Func<string> SelectRuleName { get; set; }
	}


	public class RepositoryItemCollection : List<IRepositoryItem>
	{
	}

	public class WorkingCopyCollection : List<IWorkingCopy>
	{
	}

}
