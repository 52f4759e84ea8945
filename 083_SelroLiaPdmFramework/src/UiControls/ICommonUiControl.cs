/*
 * Wraps a Windows Forms control with its descriptive info, plus close and refresh.
 */
using System.Windows.Forms;

namespace SelroLia.PdmFramework.UiControls
{
	public interface ICommonUiControl
	{
		Control Control { get; }
		ICommonUiControlInfo Info { get; }
		void Close();
		void Refresh();
	}
}
