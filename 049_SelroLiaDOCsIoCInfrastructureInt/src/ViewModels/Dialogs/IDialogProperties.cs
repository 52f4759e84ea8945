/*
 * Observable settings for a dialog or window: buttons and their texts, chrome flags, size and
 * position, title and icon, status bar text, footer notices and header items. Size, position,
 * SizeToContent and WindowState carry AffectsLayout. The host is attached through SetDialog,
 * SetWindow or SetView, and CloseDialog, CloseWindow and Commit act on it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using SelroLia.DOCs.IoC.Infrastructure.Attributes;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Dialogs;

public interface IDialogProperties : INotifyPropertyChanged
{
	/// <summary>
	/// Nullable, so no button set at all is a possible value.
	/// </summary>
	DialogButtons? Buttons { get; set; }
	bool ShowCloseButton { get; set; }
	bool ShowMaximizeButton { get; set; }
	bool ShowMinimizeButton { get; set; }
	bool CanResize { get; set; }

	string OkButtonText { get; set; }
	string CancelButtonText { get; set; }
	string YesButtonText { get; set; }
	string NoButtonText { get; set; }


	[AffectsLayout]
	double Height { get; set; }

	[AffectsLayout]
	double MaxHeight { get; set; }

	[AffectsLayout]
	double MaxWidth { get; set; }

	[AffectsLayout]
	double MinHeight { get; set; }

	[AffectsLayout]
	double MinWidth { get; set; }
	string Title { get; set; }
	object Icon { get; set; }

	bool ShowIcon { get; set; }

	[AffectsLayout]
	double Width { get; set; }

	bool IsAcceptEnabled { get; set; }

	[AffectsLayout]
	double Left { get; set; }

	[AffectsLayout]
	double Top { get; set; }
	string StatusBarDescription { get; set; }
	bool ShowStatusBarDescription { get; set; }

	bool IsDialog { get; }
	bool IsWindow { get; }
	bool HasView { get; }

	ObservableCollection<IDialogFooterNotificationViewModel> FooterNotification { get; }
	ObservableCollection<IHeaderItem> HeaderItems { get; }

	[AffectsLayout]
	WindowSizeToContent SizeToContent { get; set; }

	[AffectsLayout]
	WindowState WindowState { get; set; }

	/// <summary>
	/// Margin is the only size-like property here without AffectsLayout.
	/// </summary>
	IThickness Margin { get; set; }

	bool CloseOnEnterKeyDown { get; set; }

	void CloseDialog(DialogResult dialogResult);
	void SetDialog(IDialogBox dialog);
	void Commit();

	void CloseWindow();
	void SetWindow(IDOCsWindow window);
	void SetView(IViewDialog view);
}
