/*
 * Disposable folder picker that exposes the chosen directory as a settable name.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface IOpenFolderDialog : ICommonDialog, IDisposable
	{
		#region Свойства
		string DirectoryName { get; set; }
		#endregion Свойства
	}
}
