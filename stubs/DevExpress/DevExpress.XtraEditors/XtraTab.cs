// Stand-in for DevExpress.XtraTab: a tab control on TabControl.
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
	public class XtraTabPage : TabPage
	{
	}

	public class XtraTabControl : TabControl
	{
		public XtraTabPage SelectedTabPage
		{
			get => SelectedTab as XtraTabPage;
			set => SelectedTab = value;
		}

		public TabPageCollection TabPages => base.TabPages;
	}
}
