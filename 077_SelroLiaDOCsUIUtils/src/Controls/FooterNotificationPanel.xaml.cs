/*
 * Turns a ValidationResult assigned to the panel into a list of footer notification items. Setting
 * the ValidationResult dependency property fires OnValidationResultChanged, which rebuilds
 * ItemSource in place. It adds one FooterNotificationViewModel per message and maps each message
 * level to a DialogFooterNotificationType.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs;
using ValidationResult = SelroLia.DOCs.Common.Helpers.ValidationResult;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    /// <summary>
    /// Interaction logic for FooterNotificationPanel.xaml
    /// </summary>
    public partial class FooterNotificationPanel : UserControl
    {
        /// <summary>
        /// Only this property has a change callback, so assigning ItemSource directly does not
        /// rebuild anything.
        /// </summary>
        public static readonly DependencyProperty ValidationResultProperty = DependencyProperty.Register(nameof(ValidationResult), typeof(ValidationResult), typeof(FooterNotificationPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnValidationResultChanged));
        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(nameof(ItemSource), typeof(ObservableCollection<FooterNotificationViewModel>), typeof(FooterNotificationPanel), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));


        public FooterNotificationPanel()
        {
            InitializeComponent();
        }

        public ValidationResult ValidationResult
        {
            get => (ValidationResult)GetValue(ValidationResultProperty);
            set => SetValue(ValidationResultProperty, value);
        }

        public ObservableCollection<FooterNotificationViewModel> ItemSource
        {
            get => (ObservableCollection<FooterNotificationViewModel>)GetValue(ItemSourceProperty);
            set => SetValue(ItemSourceProperty, value);
        }

        private static void OnValidationResultChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs args)
        {
            // Ignores calls for any other object type or property before touching panel state.
            if (!(dpo is FooterNotificationPanel panel) || args.Property != ValidationResultProperty)
                return;

            // Creates the collection only when none is set, so an ItemSource supplied from outside
            // is refilled rather than replaced.
            panel.ItemSource ??= new ObservableCollection<FooterNotificationViewModel>();

            // Clearing before the null check means assigning null leaves an empty list instead of
            // the previous messages.
            panel.ItemSource.Clear();
            if (panel.ValidationResult == null)
                return;

            // Message order is kept: a result holding a Warning then an Error yields two items,
            // Warning first.
            foreach (var message in panel.ValidationResult.Messages)
            {
                panel.ItemSource.Add(new FooterNotificationViewModel
                {
                    Text = message.Message,
                    Type = ConvertType(message.Level)
                });
            }


            DialogFooterNotificationType ConvertType(ValidationResult.ValidationItemLevel level)
            {
                // A level outside the three known values throws ArgumentOutOfRangeException inside
                // the change callback, after earlier messages have already been added.
                return level switch
                {
                    ValidationResult.ValidationItemLevel.Info => DialogFooterNotificationType.Info,
                    ValidationResult.ValidationItemLevel.Warning => DialogFooterNotificationType.Warning,
                    ValidationResult.ValidationItemLevel.Error => DialogFooterNotificationType.Error,
                    _ => throw new ArgumentOutOfRangeException(nameof(level), level, null)
                };
            }
        }
    }
}
