/*
 * Fixed-size content control that displays an IconShell by hosting a grayscale-aware child inside
 * a MeasurePixelSnapper. The child is a GrayImage for icon, bitmap and image sources, or a
 * GrayBrushControl for drawing brushes. Source changes are ignored until the template has been
 * applied; OnApplyTemplate then builds the child, and each later change rebuilds or reuses it.
 * IsEnabled is pushed down to the child, which does the graying. All instances share one lazily
 * built style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using SelroLia.DOCs.UI.Utils.Images;

namespace SelroLia.DOCs.UI.Utils.Controls
{
    public class ImageControl : ContentControl
    {
        /// <summary>
        /// Set after the first template application. Before that, Source changes are only stored
        /// and are picked up by OnApplyTemplate.
        /// </summary>
        private bool _contentLoaded;
        private static Style _style;

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register
        (
            nameof(Source),
            typeof(IconShell),
            typeof(ImageControl),
            new FrameworkPropertyMetadata(IconChanged)
        );

        private static void IconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ImageControl)d).OnSourceChanged(e.NewValue as IconShell);
        }

        static ImageControl()
        {
            IsEnabledProperty.OverrideMetadata
            (
                typeof(ImageControl),
                new FrameworkPropertyMetadata(true, (d, e) => ((ImageControl)d).OnIsEnabledPropertyChanged((bool)e.NewValue))
            );

            // These defaults make an unsized control a centered 16 by 16 square with no margin.
            // Width also decides the pixel size requested from the icon.
            MarginProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(new Thickness()));
            WidthProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(16.0));
            HorizontalAlignmentProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(HorizontalAlignment.Center));
            VerticalAlignmentProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(VerticalAlignment.Center));
            HorizontalContentAlignmentProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(HorizontalAlignment.Center));
            VerticalContentAlignmentProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(VerticalAlignment.Center));
        }

        public ImageControl()
        {
            AllowDisabledSource = true;
            Content = new MeasurePixelSnapper();
            Style = GetStyle();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ChangeSource(Source);
            _contentLoaded = true;
        }

        /// <summary>
        /// Child of the pixel snapper created in the constructor. Reads return null and writes are
        /// dropped if Content has been replaced by something else.
        /// </summary>
        private FrameworkElement ImageContainer
        {
            get => ((Content as MeasurePixelSnapper)?.Child) as FrameworkElement;
            set
            {
                if (Content is MeasurePixelSnapper measurePixelSnapper)
                    measurePixelSnapper.Child = value;
            }
        }

        public IconShell Source
        {
            get => (IconShell)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public bool AllowDisabledSource { get; set; }

        private void OnSourceChanged(IconShell newValue)
        {
            if (!_contentLoaded)
                return;

            ChangeSource(newValue);
        }

        private void OnIsEnabledPropertyChanged(bool newValue)
        {
            if (ImageContainer != null)
                ImageContainer.IsEnabled = newValue;
        }

        /// <summary>
        /// Resolves the image through IconStorage and sizes the control square. For example, size
        /// 24 gives a 24 by 24 control that requests 24-pixel images.
        /// </summary>
        public static ImageControl Create(object image, double size = 16.0)
        {
            return new ImageControl { Width = size, Height = size, Source = IconStorage.Get(image) };
        }

        private void ChangeSource(IconShell source)
        {
            ImageContainer = CreateImageContainer(source);

            if (ImageContainer != null)
                ImageContainer.IsEnabled = IsEnabled;
        }

        private FrameworkElement CreateImageContainer(IconShell source)
        {
            if (source == null)
                return null;

            // Width is truncated to a whole pixel count, so a width of 16.7 requests 16.
            var size = (int)Width;

            switch (source.Type)
            {
                case IconType.Icon:
                case IconType.BitmapSource:
                case IconType.ImageSource:
                    // An existing child of the matching kind is reused, so only its properties
                    // change. A different kind, or no child, creates a new one with the shared
                    // defaults.
                    var image = ImageContainer as GrayImage;
                    if (image == null)
                    {
                        image = new GrayImage { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.Both, AllowDisabledSource = AllowDisabledSource };
                        SetDefaultControlProperties(image);
                    }

                    // Container and size are set before Source because setting Source triggers the
                    // child's update, which can read them to build the gray form.
                    image.Container = source;
                    image.ContainerImageSize = size;
                    image.Source = source.GetImageSource(size);
                    return image;

                case IconType.DrawingBrush:
                    var border = ImageContainer as GrayBrushControl;
                    if (border == null)
                    {
                        border = new GrayBrushControl { BorderThickness = new Thickness(), AllowDisabledSource = AllowDisabledSource };
                        SetDefaultControlProperties(border);
                    }

                    border.Container = source;
                    border.ContainerImageSize = size;
                    border.Source = source.Icon as DrawingBrush;
                    return border;
            }

            // Any other icon type leaves the control without a child.
            return null;
        }

        private void SetDefaultControlProperties(FrameworkElement sourceControl)
        {
            sourceControl.IsEnabled = IsEnabled;
            sourceControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            sourceControl.VerticalAlignment = VerticalAlignment.Stretch;
            sourceControl.SetBestRenderOptions();
        }

        /// <summary>
        /// Built once and shared by all instances. It clears the DevExpress theme on the control
        /// and adds a trigger that sets Margin to zero while Source is null.
        /// </summary>
        private static Style GetStyle()
        {
            if (_style == null)
            {
                _style = new Style(typeof(ImageControl));
                _style.Setters.Add(new Setter(ThemeManager.ThemeProperty, null));
                
                var trigger = new Trigger { Property = SourceProperty, Value = null };
                trigger.Setters.Add(new Setter(MarginProperty, new Thickness()));
                _style.Triggers.Add(trigger);
            }

            return _style;
        }
    }
}
