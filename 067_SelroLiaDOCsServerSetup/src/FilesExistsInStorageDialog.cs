using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// Lists the files the database keeps in a file reference storage about to be removed and asks
    /// whether to remove it all the same; with no files it answers Yes without asking.
    /// </summary>
    internal sealed class FilesExistsInStorageDialog : XtraForm
    {
        private FilesExistsInStorageDialog(IEnumerable<string> files)
        {
            Text = Properties.Resources.Warning;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 320);
            var list = new ListBoxControl { Dock = DockStyle.Fill };
            foreach (var file in files)
                list.Items.Add(file);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var no = new SimpleButton { Text = "No", DialogResult = DialogResult.No };
            var yes = new SimpleButton { Text = "Yes", DialogResult = DialogResult.Yes };
            buttons.Controls.AddRange(new Control[] { no, yes });
            Controls.Add(list);
            Controls.Add(buttons);
            CancelButton = no;
        }

        public static DialogResult ShowDialog(List<string> files)
        {
            if (files == null || files.Count == 0)
                return DialogResult.Yes;

            using (var form = new FilesExistsInStorageDialog(files))
                return form.ShowDialog();
        }
    }
}
