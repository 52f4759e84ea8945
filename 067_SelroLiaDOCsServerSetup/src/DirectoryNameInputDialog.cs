using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// Asks for the name of a new folder.
    /// </summary>
    internal sealed class DirectoryNameInputDialog : XtraForm
    {
        private readonly TextEdit _nameEdit = new TextEdit { Location = new Point(12, 12), Width = 296 };

        public DirectoryNameInputDialog()
        {
            Text = Properties.Resources.NewFolder;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 80);
            var ok = new SimpleButton { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 46) };
            var cancel = new SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 46) };
            Controls.AddRange(new Control[] { _nameEdit, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string DirectoryName
        {
            get => _nameEdit.Text;
            set => _nameEdit.Text = value;
        }
    }
}
