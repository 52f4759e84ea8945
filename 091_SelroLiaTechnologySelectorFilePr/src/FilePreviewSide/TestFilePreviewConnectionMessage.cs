/*
 * Selection message used as a connection check. Its Notify override replaces the base forwarding
 * to selection observers: it writes a trace to the temp-directory log and shows a success dialog
 * owned by the last form in Application.OpenForms.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    [Serializable]
    public class TestFilePreviewConnectionMessage : SelectedObjectChangedMessage
    {
        public TestFilePreviewConnectionMessage(Guid sessionId, CADObjectInfo selectedObject) : base(sessionId, selectedObject)
        {
        }

        protected internal override void Notify()
        {
            using (var logWriter = new LogWriter())
            {
                var logFilePath = Path.Combine(Path.GetTempPath(), "SelroLia.TechologySelector.log");

                logWriter.InitializeFileMode(logFilePath, writeApplicationInfo: false);
                logWriter.Write($"STEP 4. TestFilePreviewConnectionMessage.Notify\r\nCadObjectInfo: {(SelectedObject == null ? "NULL" : SelectedObject.ToString())}");

                // LastOrDefault yields null when no form is open, and ShowMessage then shows a
                // dialog with no owner.
                var owner = Application.OpenForms.OfType<Form>().LastOrDefault();
                ShowMessage(owner, "Проверка прошла успешно.");
            }
        }

        private void ShowMessage(Form owner, string message)
        {
            if (owner == null)
            {
                MessageBox.Show(message);
            }
            else if (owner.InvokeRequired)
            {
                // Invoke runs this method again on the form's UI thread, where InvokeRequired is
                // false and the owned dialog is shown; the calling thread waits until the dialog
                // closes.
                owner.Invoke(new Action(() => ShowMessage(owner, message)));
            }
            else
            {
                MessageBox.Show(owner, message);
            }
        }
    }
}
