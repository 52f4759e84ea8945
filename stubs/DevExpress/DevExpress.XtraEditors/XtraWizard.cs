// Stand-in for DevExpress.XtraWizard: a wizard as a panel of pages with Back, Next, Finish and
// Cancel buttons. The selected page fills the space between a header (the page's Text and
// DescriptionText) and the button row; the buttons are the wizard's own child controls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
	public enum WizardStyle { Wizard97, WizardAero }

	public enum Direction { Forward, Backward }

	public class BaseWizardPage : UserControl
	{
		private bool _allowNext = true;
		private bool _allowBack = true;
		private bool _allowCancel = true;
		private bool _allowFinish = true;
		private bool _visible = true;
		private string _descriptionText = string.Empty;

		internal event EventHandler StateChanged;

		public BaseWizardPage()
		{
			base.Visible = false;
		}

		/// <summary>
		/// Whether the page takes part in the wizard: Next and Back pass over a page set invisible.
		/// </summary>
		public new bool Visible
		{
			get => _visible;
			set { _visible = value; OnStateChanged(); }
		}

		public bool AllowNext
		{
			get => _allowNext;
			set { _allowNext = value; OnStateChanged(); }
		}

		public bool AllowBack
		{
			get => _allowBack;
			set { _allowBack = value; OnStateChanged(); }
		}

		public bool AllowCancel
		{
			get => _allowCancel;
			set { _allowCancel = value; OnStateChanged(); }
		}

		public bool AllowFinish
		{
			get => _allowFinish;
			set { _allowFinish = value; OnStateChanged(); }
		}

		public string DescriptionText
		{
			get => _descriptionText;
			set { _descriptionText = value ?? string.Empty; OnStateChanged(); }
		}

		public override string Text
		{
			get => base.Text;
			set { base.Text = value; OnStateChanged(); }
		}

		/// <summary>
		/// Shows or hides the page itself on the wizard.
		/// </summary>
		internal void Display(bool shown) => base.Visible = shown;

		private void OnStateChanged() => StateChanged?.Invoke(this, EventArgs.Empty);
	}

	public class WizardPage : BaseWizardPage
	{
	}

	public class WelcomeWizardPage : BaseWizardPage
	{
		/// <summary>
		/// The stub never paints IntroductionText or ProceedText, while the DevExpress welcome page
		/// shows them.
		/// </summary>
		public string IntroductionText { get; set; }

		public string ProceedText { get; set; }
	}

	public class CompletionWizardPage : BaseWizardPage
	{
		/// <summary>
		/// The stub never paints FinishText or ProceedText, while the DevExpress completion page
		/// shows them.
		/// </summary>
		public string FinishText { get; set; }

		public string ProceedText { get; set; }
	}

	public class WizardPageCollection : CollectionBase
	{
		private readonly WizardControl _owner;

		internal WizardPageCollection(WizardControl owner) => _owner = owner;

		public BaseWizardPage this[int index] => (BaseWizardPage)List[index];

		public int Add(BaseWizardPage page) => List.Add(page);

		public void AddRange(BaseWizardPage[] pages)
		{
			foreach (var page in pages)
				List.Add(page);
		}

		public void Insert(int index, BaseWizardPage page) => List.Insert(index, page);

		public void Remove(BaseWizardPage page) => List.Remove(page);

		public int IndexOf(BaseWizardPage page) => List.IndexOf(page);

		public bool Contains(BaseWizardPage page) => List.Contains(page);

		protected override void OnInsertComplete(int index, object value) => _owner.OnPageAdded((BaseWizardPage)value);

		protected override void OnRemoveComplete(int index, object value) => _owner.OnPageRemoved((BaseWizardPage)value);
	}

	public class WizardPageChangedEventArgs : EventArgs
	{
		public WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction)
		{
			PrevPage = prevPage;
			Page = page;
			Direction = direction;
		}

		public BaseWizardPage PrevPage { get; }

		public BaseWizardPage Page { get; }

		public Direction Direction { get; }
	}

	public class WizardPageChangingEventArgs : EventArgs
	{
		public WizardPageChangingEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction)
		{
			PrevPage = prevPage;
			Page = page;
			Direction = direction;
		}

		public BaseWizardPage PrevPage { get; }

		public BaseWizardPage Page { get; set; }

		public Direction Direction { get; }

		public bool Cancel { get; set; }
	}

	public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);

	public delegate void WizardPageChangingEventHandler(object sender, WizardPageChangingEventArgs e);

	public class WizardCommandButtonClickEventArgs : EventArgs
	{
		public WizardCommandButtonClickEventArgs(BaseWizardPage page) => Page = page;

		public BaseWizardPage Page { get; }

		public bool Handled { get; set; }
	}

	public delegate void WizardCommandButtonClickEventHandler(object sender, WizardCommandButtonClickEventArgs e);

	public class CustomizeCommandButtonsEventArgs : EventArgs
	{
		internal CustomizeCommandButtonsEventArgs(BaseWizardPage page, WizardButton prev, WizardButton next, WizardButton cancel, WizardButton finish)
		{
			Page = page;
			PrevButton = prev;
			NextButton = next;
			CancelButton = cancel;
			FinishButton = finish;
		}

		public BaseWizardPage Page { get; }

		public WizardButton PrevButton { get; }

		public WizardButton NextButton { get; }

		public WizardButton CancelButton { get; }

		public WizardButton FinishButton { get; }
	}

	public delegate void CustomizeCommandButtonsEventHandler(object sender, CustomizeCommandButtonsEventArgs e);

	/// <summary>
	/// A button on the wizard's button row.
	/// </summary>
	public class WizardButton : Button
	{
		public WizardButton(WizardControl wizard)
		{
			Size = new Size(75, 23);
			wizard?.Controls.Add(this);
			BringToFront();
		}
	}

	public class WizardControl : Control, ISupportInitialize
	{
		public DevExpress.LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new DevExpress.LookAndFeel.UserLookAndFeel();

		private const int ButtonRowHeight = 46;
		private const int HeaderHeight = 56;

		private readonly WizardButton _prevButton;
		private readonly WizardButton _nextButton;
		private readonly WizardButton _cancelButton;
		private BaseWizardPage _selectedPage;
		private string _nextText = "Next >";
		private string _finishText = "Finish";

		public WizardControl()
		{
			Pages = new WizardPageCollection(this);
			Dock = DockStyle.Fill;
			_prevButton = new WizardButton(this) { Text = PreviousText, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			_nextButton = new WizardButton(this) { Text = _nextText, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			_cancelButton = new WizardButton(this) { Text = CancelText, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
			_prevButton.Click += (sender, e) => OnPrevClick();
			_nextButton.Click += (sender, e) => OnNextClick();
			_cancelButton.Click += (sender, e) => OnCancelClick();
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
		}

		public WizardPageCollection Pages { get; }

		/// <summary>
		/// Only stored: the stub lays out and paints the same way for either style, while
		/// DevExpress switches the wizard's look by it.
		/// </summary>
		public WizardStyle WizardStyle { get; set; }

		/// <summary>
		/// The constructor reads this and CancelText only once to caption the buttons, so setting
		/// either later leaves the old text on the button in this stub; DevExpress shows the new
		/// caption.
		/// </summary>
		public string PreviousText { get; set; } = "< Back";

		public string CancelText { get; set; } = "Cancel";

		public string NextText
		{
			get => _nextText;
			set { _nextText = value; UpdateButtons(); }
		}

		public string FinishText
		{
			get => _finishText;
			set { _finishText = value; UpdateButtons(); }
		}

		public event WizardPageChangingEventHandler SelectedPageChanging;

		public event WizardPageChangedEventHandler SelectedPageChanged;

		public event WizardCommandButtonClickEventHandler NextClick;

		public event WizardCommandButtonClickEventHandler PrevClick;

		public event CancelEventHandler FinishClick;

		public event CancelEventHandler CancelClick;

		public event CustomizeCommandButtonsEventHandler CustomizeCommandButtons;

		public BaseWizardPage SelectedPage
		{
			get => _selectedPage;
			set
			{
				if (value == null || value == _selectedPage)
					return;
				var previous = _selectedPage;
				int from = previous == null ? -1 : Pages.IndexOf(previous);
				ShowPage(value, from <= Pages.IndexOf(value) ? Direction.Forward : Direction.Backward, previous);
			}
		}

		public int SelectedPageIndex
		{
			get => _selectedPage == null ? -1 : Pages.IndexOf(_selectedPage);
			set => SelectedPage = Pages[value];
		}

		/// <summary>
		/// Moves to the next page as the Next button does, through SelectedPageChanging.
		/// </summary>
		public void SetNextPage() => Navigate(Direction.Forward);

		public void SetPreviousPage() => Navigate(Direction.Backward);

		private void OnNextClick()
		{
			if (_selectedPage is CompletionWizardPage)
			{
				var cancel = new CancelEventArgs();
				FinishClick?.Invoke(this, cancel);
				if (!cancel.Cancel)
					FindForm()?.Close();
				return;
			}

			var e = new WizardCommandButtonClickEventArgs(_selectedPage);
			NextClick?.Invoke(this, e);
			if (!e.Handled)
				Navigate(Direction.Forward);
		}

		private void OnPrevClick()
		{
			var e = new WizardCommandButtonClickEventArgs(_selectedPage);
			PrevClick?.Invoke(this, e);
			if (!e.Handled)
				Navigate(Direction.Backward);
		}

		private void OnCancelClick()
		{
			var cancel = new CancelEventArgs();
			CancelClick?.Invoke(this, cancel);
			if (!cancel.Cancel)
				FindForm()?.Close();
		}

		/// <summary>
		/// The nearest page in the direction that takes part in the wizard; the handlers of
		/// SelectedPageChanging may cancel the move or choose another page.
		/// </summary>
		private void Navigate(Direction direction)
		{
			int index = _selectedPage == null ? -1 : Pages.IndexOf(_selectedPage);
			BaseWizardPage target = null;
			for (int i = direction == Direction.Forward ? index + 1 : index - 1; i >= 0 && i < Pages.Count; i += direction == Direction.Forward ? 1 : -1)
			{
				if (Pages[i].Visible)
				{
					target = Pages[i];
					break;
				}
			}
			if (target == null)
				return;
			ShowPage(target, direction, _selectedPage);
		}

		private void ShowPage(BaseWizardPage target, Direction direction, BaseWizardPage previous)
		{
			if (previous != null)
			{
				var changing = new WizardPageChangingEventArgs(previous, target, direction);
				SelectedPageChanging?.Invoke(this, changing);
				if (changing.Cancel || changing.Page == null || changing.Page == previous)
					return;
				target = changing.Page;
			}

			_selectedPage = target;
			foreach (var page in Pages.Cast<BaseWizardPage>())
				page.Display(page == target);
			LayoutPages();
			UpdateButtons();
			Invalidate();
			SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(previous, target, direction));
			UpdateButtons();
		}

		internal void OnPageAdded(BaseWizardPage page)
		{
			if (!Controls.Contains(page))
				Controls.Add(page);
			page.StateChanged -= OnPageStateChanged;
			page.StateChanged += OnPageStateChanged;
			if (_selectedPage == null && !DesignModeInit)
				SelectFirst();
			else
				page.Display(page == _selectedPage);
		}

		internal void OnPageRemoved(BaseWizardPage page)
		{
			page.StateChanged -= OnPageStateChanged;
			page.Display(false);
		}

		private bool DesignModeInit { get; set; }

		private void SelectFirst()
		{
			if (Pages.Count == 0)
				return;
			_selectedPage = Pages[0];
			foreach (var page in Pages.Cast<BaseWizardPage>())
				page.Display(page == _selectedPage);
			LayoutPages();
			UpdateButtons();
		}

		private void OnPageStateChanged(object sender, EventArgs e)
		{
			if (sender == _selectedPage)
			{
				UpdateButtons();
				Invalidate(new Rectangle(0, 0, Width, HeaderHeight));
			}
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			if (e.Control is BaseWizardPage page)
			{
				page.Display(page == _selectedPage);
				LayoutPage(page);
			}
		}

		/// <summary>
		/// The Back, Next (Finish on the completion page) and Cancel buttons as the selected page
		/// allows them; CustomizeCommandButtons then places the wizard's other buttons.
		/// </summary>
		private void UpdateButtons()
		{
			if (_nextButton == null)
				return;
			var page = _selectedPage;
			int index = page == null ? -1 : Pages.IndexOf(page);
			bool last = page is CompletionWizardPage;
			_prevButton.Enabled = page != null && page.AllowBack && Pages.Cast<BaseWizardPage>().Take(Math.Max(0, index)).Any(p => p.Visible);
			_nextButton.Text = last ? _finishText : _nextText;
			_nextButton.Enabled = page != null && (last ? page.AllowFinish : page.AllowNext);
			_cancelButton.Enabled = page != null && page.AllowCancel;
			_prevButton.Visible = !(page is WelcomeWizardPage);
			LayoutButtons();
			if (page != null)
				CustomizeCommandButtons?.Invoke(this, new CustomizeCommandButtonsEventArgs(page, _prevButton, _nextButton, _cancelButton, _nextButton));
		}

		private void LayoutButtons()
		{
			if (_prevButton == null || _nextButton == null || _cancelButton == null)
				return;
			int y = Height - ButtonRowHeight + (ButtonRowHeight - _nextButton.Height) / 2;
			int x = Width - 12 - _cancelButton.Width;
			_cancelButton.Location = new Point(x, y);
			x -= 12 + _nextButton.Width;
			_nextButton.Location = new Point(x, y);
			x -= 6 + _prevButton.Width;
			_prevButton.Location = new Point(x, y);
		}

		private Rectangle PageBounds => _selectedPage is WelcomeWizardPage || _selectedPage is CompletionWizardPage
			? new Rectangle(0, HeaderHeight, Width, Math.Max(0, Height - HeaderHeight - ButtonRowHeight))
			: new Rectangle(12, HeaderHeight, Math.Max(0, Width - 24), Math.Max(0, Height - HeaderHeight - ButtonRowHeight));

		private void LayoutPage(BaseWizardPage page) => page.Bounds = PageBounds;

		private void LayoutPages()
		{
			foreach (var page in Pages.Cast<BaseWizardPage>())
				LayoutPage(page);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			LayoutPages();
			LayoutButtons();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var page = _selectedPage;
			using (var bold = new Font(Font.FontFamily, Font.Size + 3, FontStyle.Bold))
			{
				string title = page == null || string.IsNullOrEmpty(page.Text) ? Text : page.Text;
				TextRenderer.DrawText(e.Graphics, title, bold, new Point(12, 8), ForeColor);
				if (page != null)
					TextRenderer.DrawText(e.Graphics, page.DescriptionText, Font, new Rectangle(24, 32, Width - 36, HeaderHeight - 32), ForeColor, TextFormatFlags.WordBreak);
			}
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, HeaderHeight - 2, Width, HeaderHeight - 2);
			e.Graphics.DrawLine(SystemPens.ControlDark, 0, Height - ButtonRowHeight, Width, Height - ButtonRowHeight);
		}

		public void BeginInit() => DesignModeInit = true;

		public void EndInit()
		{
			DesignModeInit = false;
			if (_selectedPage == null)
				SelectFirst();
		}
	}
}
