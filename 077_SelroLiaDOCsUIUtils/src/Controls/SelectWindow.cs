/*
 * Base class for modal tool-window dialogs whose OK and Cancel buttons live in a shared content
 * template. After the template is applied the window hooks Loaded, finds the two buttons by name
 * in the rendered template, and routes their clicks through the overridable OnOkButtonClick and
 * OnCancelButtonClick before setting DialogResult. While FooterValidationResult reports an error,
 * OK is disabled and its click ignored, but only when DisableOkOnValidationError is set.
 * Subclasses extend it through the OnLoadingContent, OnLoaded and OnUnloaded hooks.
 */
using System.Windows;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Timers;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.UI.Utils.Images;
using System.Linq;
using SelroLia.DOCs.UI.Utils.Helpers;
using SelroLia.DOCs.Model;
using System;
using ValidationResult = SelroLia.DOCs.Common.Helpers.ValidationResult;

namespace SelroLia.DOCs.UI.Utils.Controls
{
	public class SelectWindow : DXWindow
	{
		public static readonly DependencyProperty FooterValidationResultProperty = DependencyProperty.Register(
			"FooterValidationResult", typeof(ValidationResult), typeof(SelectWindow),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender,
				OnValidationResultChanged)
		);
		private ITimerAction _act;
		public ValidationResult FooterValidationResult
		{
			get
			{
				return (ValidationResult)GetValue(FooterValidationResultProperty);
			}
			set
			{
				SetValue(FooterValidationResultProperty, value);
			}
		}
		private static void OnValidationResultChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
		{
			var sw = dpo as SelectWindow;
			if (sw == null) return;
			if (args.Property != FooterValidationResultProperty) return;
			sw.RefreshOkButtonEnabled();
		}
		public SelectWindow()
		{
			WindowStyle = WindowStyle.ToolWindow;
			ThemeManager.SetThemeName(this, "DXStyle");
			ContentTemplate = ResourceDictionaryManager.GetValue<DataTemplate>("/SelroLia.DOCs.UI.Utils;component/Controls/SelectWindowTemplate.xaml", "SelectWindowTemplate");
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// OnLoadingContent runs before Loaded is hooked, so subclasses can fill in content
			// before the buttons are looked up.
			OnLoadingContent();
			if (Icon == null) Icon = Icons.Application.ToSmallBitmapSource();
			Loaded += Window_Loaded;
			Unloaded += Window_Unloaded;

			IsContentLoaded = true;
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Panel buttonPanel = FrameworkManager.FindByName<StackPanel>(FrameworkManager.FindParentByName<ContentPresenter>(Content as DependencyObject, "contentPresenter"), "buttonPanel");
			Button[] buttons = buttonPanel?.Children.OfType<Button>().ToArray();

			// The button panel can be absent while the template is not yet realised; a retry is
			// scheduled after one second and marshalled back to the UI thread with
			// Dispatcher.Invoke.
			if (buttons == null)
			{
				_act = new DelegateTimerAction(() =>
				{
					Dispatcher.Invoke(() => { Window_Loaded(null, null); });
				});
				WeakMultiTimer.Start(_act, TimeSpan.FromSeconds(1));
				return;
			}

			OkButton = buttons.FirstOrDefault(b => b.Name == "okButton");
			CancelButton = buttons.FirstOrDefault(b => b.Name == "cancelButton");

			if (OkButton != null)
				OkButton.Click += OkButton_Click;

			if (CancelButton != null)
				CancelButton.Click += CancelButton_Click;

			// OnLoaded runs only after the buttons were looked up and wired, though either may
			// still be null if no button carries its name.
			OnLoaded();
			RefreshOkButtonEnabled();
		}

		private void RefreshOkButtonEnabled()
		{
			if(!DisableOkOnValidationError)
				return;

			if(OkButton == null)
				return;

			// A null validation result counts as no error, so OK stays enabled; changing
			// DisableOkOnValidationError itself does not refresh the button.
			OkButton.IsEnabled = !(FooterValidationResult?.HasError ?? false);
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			if (OkButton != null)
				OkButton.Click -= OkButton_Click;

			if (CancelButton != null)
				CancelButton.Click -= CancelButton_Click;

			OnUnloaded();
		}

		protected Button OkButton { get; private set; }

		protected Button CancelButton { get; private set; }

		public bool DisableOkOnValidationError { get; set; }

		protected bool IsContentLoaded
		{
			get; private set;
		}

		protected virtual void OnLoadingContent()
		{
		}

		protected virtual void OnLoaded()
		{
		}

		protected virtual void OnUnloaded()
		{
		}

		protected virtual bool OnOkButtonClick()
		{
			return true;
		}

		protected virtual bool OnCancelButtonClick()
		{
			return true;
		}

		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			if (DialogResult != null) //предотвращает повторный клик после закрытия
				return;

			if (DisableOkOnValidationError)
			{
				if (FooterValidationResult?.HasError ?? false)
					return;
			}

			// A false return from the hook keeps the window open; setting DialogResult closes a
			// window shown with ShowDialog.
			if (OnOkButtonClick() == false)
				return;

			DialogResult = true;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if (DialogResult != null) //предотвращает повторный клик после закрытия
				return;

			if (OnCancelButtonClick() == false)
				return;

			DialogResult = false;
		}
	}
}
