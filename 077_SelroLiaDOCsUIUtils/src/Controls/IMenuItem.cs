using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	/// <summary>
	/// A toolbar or menu item of this library (button, check button, split button, sub-menu): what
	/// BarManagerExtension sets when it creates one and shows in its tooltip.
	/// </summary>
	public interface IMenuItem
	{
		string Caption { get; set; }

		IconShell Image { get; set; }

		string HintText { get; set; }

		KeyGesture KeyGesture { get; set; }

		SuperTip SuperTip { get; set; }
	}
}
