using System;
using System.Diagnostics;
using System.Windows.Forms;

using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.UI.Objects.References.Files.Commands
{
	/// <summary>
	/// Opens files of the files reference in the programs they belong to (the template of a Word
	/// report, to edit its design).
	/// </summary>
	public class ImportFilesUIHelper
	{
		/// <summary>
		/// The files go to the folder given (to the reference's root when null).
		/// </summary>
		public ImportFilesUIHelper(FileReference reference, FolderObject folder, Boolean interactive)
		{
			Reference = reference ?? throw new ArgumentNullException(nameof(reference));
		}

		public FileReference Reference { get; }

		/// <summary>
		/// The window messages are shown over.
		/// </summary>
		public Control ParentWndow { get; set; }

		/// <summary>
		/// Takes the file's current version into the working folder (checked out first when it is
		/// opened for editing) and opens it in its program; true when the program was started.
		/// </summary>
		public Boolean OpenFile(FileObject file, Boolean forEdit, Boolean waitForExit)
		{
			if (file == null)
			{
				throw new ArgumentNullException(nameof(file));
			}

			try
			{
				if (forEdit && !file.IsCheckedOutByCurrentUser)
				{
					SelroLia.DOCs.Model.Desktop.Desktop.CheckOut(file, false);
				}

				file.GetHeadRevision();

				var process = Process.Start(new ProcessStartInfo(file.LocalPath) { UseShellExecute = true });
				if (waitForExit)
				{
					process?.WaitForExit();
				}

				return process != null;
			}
			catch (Exception error)
			{
				MessageBox.Show(ParentWndow, error.Message, file.Name.Value, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}
	}
}
