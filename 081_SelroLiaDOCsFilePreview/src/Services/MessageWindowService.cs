using System.Windows.Forms;

namespace SelroLia.DOCsFilePreview.Services
{
    /// <summary>
    /// Shows messages to the user of the preview.
    /// </summary>
    public class MessageWindowService
    {
        public void ShowWarning(string message)
        {
            MessageBox.Show(message, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
