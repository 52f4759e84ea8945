/*
 * Diagram-level settings that are serialized to XML: series, panes, titles and legends as arrays,
 * plus the diagram type, formulas, theme, palette, navigation, scroll bar and legend placement as
 * attributes. The constructor creates empty collections and sets the defaults. The navigation
 * setters keep one rule: when paging along an axis is turned off, that axis's always-visible
 * scroll bar flag is cleared as well. The rule runs only from those setters, so setting a scroll
 * bar flag to true while navigation is off is not undone.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;
using SelroLia.DOCs.Model.Configuration.Dialogs;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    public class DiagramSettings
    {
        /// <summary>
        /// Starts false, so a new diagram has vertical paging off, and CheckYNavigation runs only
        /// once the value changes.
        /// </summary>
        private bool _isYNavigationEnabled;

        /// <summary>
        /// Starts true, so the constructor's later assignment of true hits the equality check and
        /// returns without calling CheckXNavigation.
        /// </summary>
        private bool _isXNavigationEnabled = true;

        /// <summary>
        /// All four collections exist after construction, so code that adds series, panes, titles
        /// or legends does not need a null check on a fresh instance.
        /// </summary>
        public DiagramSettings()
        {
            Series = new ObservableCollection<SeriesSettings>();
            Panes = new ObservableCollection<PaneSettings>();
            Titles = new ObservableCollection<TitleSettings>();
            Legends = new ObservableCollection<LegendSettings>();
            LegendHorizontalPosition = HorizontalPositionType.RightOutside;
            LegendVerticalPosition = VerticalPositionType.Top;
            LegendOrientation = Orientation.Vertical;
            // Has no effect beyond the field initializer, because the setter returns early when
            // the value is unchanged.
            IsXNavigationEnabled = true;
            IsAxisXSynchronize = true;
            IsLegendVisible = true;
        }

        /// <summary>Тип диаграммы.</summary>
        [XmlAttribute]
        public DiagramType DiagramType { get; set; }

        /// <summary> Серии. </summary>
        [XmlArray]
        public ObservableCollection<SeriesSettings> Series { get; set; }

        /// <summary> Панели. </summary>
        [XmlArray]
        public ObservableCollection<PaneSettings> Panes { get; set; }

        /// <summary> Список заголовков(титров) диаграммы. </summary>
        [XmlArray]
        public ObservableCollection<TitleSettings> Titles { get; set; }

        /// <summary> Диаграмма повёрнута. </summary>
        [XmlAttribute]
        public bool IsRotated { get; set; }

        [XmlAttribute]
        public bool LoadDataOnlyWithCurrentObject { get; set; }

        /// <summary>Переменные</summary>
        [XmlAttribute]
        public string VariablesDataString { get; set; }

        /// <summary>Формула для вычисления отрезков</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string ElementsFormula { get; set; }

        /// <summary>Формула для вычисления графиков</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string SeriesFormula { get; set; }

        /// <summary>Формула для вычисления точек графиков</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string SeriesPointFormula { get; set; }

        /// <summary>Тема</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string ThemeName { get; set; }

        /// <summary>Палитра цветов</summary>
        [XmlAttribute]
        public PaletteType PaletteType { get; set; }

        /// <summary>
        /// Возможность скроллить страницей по горизонтали.
        /// </summary>
        [XmlAttribute]
        public bool IsXNavigationEnabled
        {
            get => _isXNavigationEnabled;
            set
            {
                // Skipping equal values means the scroll bar check runs only on a real change, for
                // example from true to false.
                if (_isXNavigationEnabled == value)
                {
                    return;
                }

                _isXNavigationEnabled = value;
                // Runs after the field is updated, because the check reads the new value from the
                // field.
                CheckXNavigation();
            }
        }

        /// <summary>
        /// Возможность скроллить страницей по вертикали.
        /// </summary>
        [XmlAttribute]
        public bool IsYNavigationEnabled
        {
            get => _isYNavigationEnabled;
            set
            {
                if (_isYNavigationEnabled == value)
                {
                    return;
                }

                _isYNavigationEnabled = value;
                CheckYNavigation();
            }
        }

        /// <summary>
        /// Стабильный горизонтальный скролл.
        /// </summary>
        [XmlAttribute]
        public bool IsHorizontalScrollBarVisible { get; set; }

        /// <summary>
        /// Стабильный вертикальный скролл.
        /// </summary>
        [XmlAttribute]
        public bool IsVerticalScrollBarVisible { get; set; }

        /// <summary> Синхронизация оси X по всем панелям. </summary>
        [XmlAttribute]
        public bool IsAxisXSynchronize { get; set; }

        /// <summary>
        /// A list of separate legend entries, independent of the single-legend properties declared
        /// below it.
        /// </summary>
        [XmlArray]
        public ObservableCollection<LegendSettings> Legends { get; set; }

        [XmlAttribute]
        public bool IsLegendVisible { get; set; }

        [XmlAttribute]
        public HorizontalPositionType LegendHorizontalPosition { get; set; }

        [XmlAttribute]
        public VerticalPositionType LegendVerticalPosition { get; set; }

        [XmlAttribute]
        public Orientation LegendOrientation { get; set; }

        /// <summary>
        /// Example: with IsHorizontalScrollBarVisible true, setting IsXNavigationEnabled to false
        /// sets the scroll bar flag to false. Turning navigation back on does not restore it.
        /// </summary>
        private void CheckXNavigation()
        {
            if (!_isXNavigationEnabled && IsHorizontalScrollBarVisible)
            {
                IsHorizontalScrollBarVisible = false;
            }
        }

        /// <summary>
        /// Mirrors CheckXNavigation for the vertical axis: turning off Y navigation clears
        /// IsVerticalScrollBarVisible, and turning it back on does not restore the flag.
        /// </summary>
        private void CheckYNavigation()
        {
            if (!_isYNavigationEnabled && IsVerticalScrollBarVisible)
            {
                IsVerticalScrollBarVisible = false;
            }
        }
    }
}
