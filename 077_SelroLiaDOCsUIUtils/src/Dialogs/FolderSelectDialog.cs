using System;
using System.Windows.Forms;

namespace SelroLia.DOCs.UI.Utils.Dialogs
{
	/// <summary>
	/// Asks for a folder: opens at <see cref="InitialDirectory"/> (the default folder when null)
	/// and gives the chosen folder in <see cref="FileName"/>.
	/// </summary>
	public sealed class FolderSelectDialog : IDisposable
	{
		private readonly FolderBrowserDialog _dialog = new FolderBrowserDialog { ShowNewFolderButton = true };

		public string InitialDirectory { get; set; }

		public string FileName { get; private set; }

		/// <summary>
		/// True when a folder was chosen.
		/// </summary>
		public bool ShowDialog()
		{
			_dialog.SelectedPath = InitialDirectory ?? string.Empty;

			if (_dialog.ShowDialog() != DialogResult.OK)
			{
				return false;
			}

			FileName = _dialog.SelectedPath;
			return true;
		}

		public void Dispose() => _dialog.Dispose();
	}
}
