using System;
using System.Windows.Forms;

namespace SelroLia.DOCs.ServerSetup
{
    /// <summary>
    /// The setup wizard as MainFormFactory hands it to its host: a window the host shows.
    /// </summary>
    public interface IMainForm : IWin32Window, IDisposable
    {
        DialogResult ShowDialog();

        DialogResult ShowDialog(IWin32Window owner);
    }
}
