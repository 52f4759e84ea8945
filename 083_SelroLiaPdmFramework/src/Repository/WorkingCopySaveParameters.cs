/*
 * Settings for saving a working copy: the owner window, a path map that starts empty, file links,
 * the previous path and a Check flag that starts true.
 */
using System;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Repository
{
	public sealed class WorkingCopySaveParameters
	{
		public WorkingCopySaveParameters()
		{
			Check = true;
			PathMap = new AbsolutePathDictionary();
		}

		public IntPtr Owner { get; set; }

		public AbsolutePathDictionary PathMap { get; set; }

		public IFileLinkCollection FileLinks { get; set; }

		public string PreviousPath { get; set; }

		public bool Check { get; set; }
	}


}
