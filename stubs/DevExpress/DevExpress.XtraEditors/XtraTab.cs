// Stand-in for DevExpress.XtraTab: a tab control on TabControl.
using System;
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
	public class XtraTabPage : TabPage
	{
		private bool _pageVisible = true;
		private TabControl _owner;
		private int _index;

		/// <summary>
		/// A hidden page leaves its tab control and comes back at its place when shown again.
		/// </summary>
		public bool PageVisible
		{
			get => _pageVisible;
			set
			{
				if (_pageVisible == value)
					return;
				_pageVisible = value;
				if (!value)
				{
					_owner = Parent as TabControl;
					if (_owner != null)
					{
						_index = _owner.TabPages.IndexOf(this);
						_owner.TabPages.Remove(this);
					}
				}
				else if (_owner != null)
					_owner.TabPages.Insert(Math.Min(_index, _owner.TabPages.Count), this);
			}
		}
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
