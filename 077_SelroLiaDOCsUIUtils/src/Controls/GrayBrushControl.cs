/*
 * Border that shows a brush through its Background and swaps in a grayscale version while
 * disabled. Setting Source clears both cached brushes and redraws; toggling IsEnabled reuses the
 * caches and takes the current Background as input. The gray brush comes from the IconShell
 * Container at ContainerImageSize when one is set, otherwise from converting the cached enabled
 * brush. With AllowDisabledSource false, IsEnabled changes are ignored and a new Source is always
 * shown in its enabled form.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class GrayBrushControl : Border
    {
        /// <summary>
        /// Caches are filled lazily by UpdateSource and cleared whenever Source changes. The
        /// enabled brush is kept so the original can be restored after Background has held the gray
        /// one.
        /// </summary>
        private Brush _enabledSource;
        private Brush _disabledSource;

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register
        (
            nameof(Source),
            typeof(Brush),
            typeof(GrayBrushControl),
            new FrameworkPropertyMetadata((d, e) => ((GrayBrushControl)d).OnSourceChanged(e.NewValue as Brush))
        );

        static GrayBrushControl()
        {
            IsEnabledProperty.OverrideMetadata
            (
                typeof(GrayBrushControl),
                new FrameworkPropertyMetadata(true, (d, e) => ((GrayBrushControl)d).OnIsEnabledPropertyChanged((bool)e.NewValue))
            );
        }

        public GrayBrushControl()
        {
            AllowDisabledSource = true;
        }

        public Brush Source
        {
            get => (Brush)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public IconShell Container { get; set; }

        public int ContainerImageSize { get; set; }

        public bool AllowDisabledSource { get; set; }

        private void OnSourceChanged(Brush newValue)
        {
            var isEnabled = AllowDisabledSource ? IsEnabled : true;

            UpdateSource(newValue, isEnabled, true);
        }

        private void OnIsEnabledPropertyChanged(bool newValue)
        {
            if (!AllowDisabledSource)
                return;

            UpdateSource(Background, newValue);
        }

        private void UpdateSource(Brush source, bool isEnabled, bool resetCache = false)
        {
            if (resetCache)
            {
                _enabledSource = null;
                _disabledSource = null;
            }

            if (source == null)
            {
                SetSource(null);
                return;
            }

            // Only the first brush after a reset is kept, so on an IsEnabled change a gray
            // Background passed in does not replace the original.
            if (_enabledSource == null)
                _enabledSource = source;

            if (isEnabled)
            {
                Background = _enabledSource;
                SetSource(_enabledSource);
            }
            else
            {
                if (_disabledSource == null)
                    _disabledSource = Container == null ? _enabledSource.ToGrayBrush() : Container.GetGrayDrawingBrush(ContainerImageSize);

                SetSource(_disabledSource);
            }
        }

        private void SetSource(Brush newValue)
        {
            if (Background != newValue)
                Background = newValue;
        }
    }
}
