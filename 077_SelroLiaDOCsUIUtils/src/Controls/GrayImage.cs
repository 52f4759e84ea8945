/*
 * Shows an image that switches to a grayscale version with an opacity mask while the control is
 * disabled. Overridden metadata for Source and IsEnabled sends both changes into one update
 * method. That method caches the enabled image, the gray image and its mask until a new Source
 * arrives. A flag stops the update from reacting to its own Source assignments. Setting
 * AllowDisabledSource to false makes the control always show the enabled image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class GrayImage : Image
    {
        private bool _needUpdateSource = true;
        private ImageSource _enabledSource;
        private ImageSource _disabledSource;
        private Brush _disabledOpacityMask;

        static GrayImage()
        {
            // Overriding metadata replaces the change callbacks for this type only, and the
            // default value stays true.
            IsEnabledProperty.OverrideMetadata
            (
                typeof(GrayImage),
                new FrameworkPropertyMetadata(true, (d, e) => ((GrayImage)d).OnIsEnabledPropertyChanged((bool)e.NewValue))
            );

            SourceProperty.OverrideMetadata
            (
                typeof(GrayImage),
                new FrameworkPropertyMetadata(null, (d, e) => ((GrayImage)d).OnSourcePropertyChanged(e.NewValue as ImageSource))
            );
        }

        public GrayImage()
        {
            AllowDisabledSource = true;
        }

        public IconShell Container { get; set; }

        public int ContainerImageSize { get; set; }

        public bool AllowDisabledSource { get; set; }

        private void OnSourcePropertyChanged(ImageSource newValue)
        {
            // With disabled sources turned off, a new Source is always treated as enabled,
            // whatever IsEnabled holds.
            var isEnabled = AllowDisabledSource ? IsEnabled : true;

            UpdateSource(newValue, isEnabled, true);
        }

        private void OnIsEnabledPropertyChanged(bool newValue)
        {
            if (!AllowDisabledSource)
                return;

            // This forces the update through without resetting the cache, so toggling IsEnabled
            // reuses images already built.
            _needUpdateSource = true;
            UpdateSource(Source, newValue);
        }

        private void UpdateSource(ImageSource source, bool isEnabled, bool resetCache = false)
        {
            // Only the re-entrant Source assignment made below is ignored; the flag is clear
            // just while that assignment runs.
            if (!_needUpdateSource)
                return;

            if (resetCache)
            {
                _enabledSource = null;
                _disabledSource = null;
                _disabledOpacityMask = null;
            }

            // A null source only clears the mask and returns before the flag is cleared, so later
            // changes still go through.
            if (source == null)
            {
                OpacityMask = null;
                return;
            }

            _needUpdateSource = false;

            if (isEnabled)
            {
                if (_enabledSource == null)
                    _enabledSource = (source as FormatConvertedBitmap)?.Source ?? source;

                Source = _enabledSource;
                OpacityMask = null;
            }
            else
            {
                if (_disabledSource == null)
                {
                    // When a container is set, its gray image at ContainerImageSize is used
                    // instead of converting the source itself.
                    _disabledSource = Container?.GetGrayImageSource(ContainerImageSize) ?? source.ToGrayImageSource();
                    _disabledOpacityMask = _disabledSource.ToGrayOpacityMask();
                }

                Source = _disabledSource;
                OpacityMask = _disabledOpacityMask;
            }

            _needUpdateSource = true;
        }
    }
}
