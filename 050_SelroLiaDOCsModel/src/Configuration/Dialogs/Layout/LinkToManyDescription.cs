/*
 * Describes a to-many link item in a dialog layout, adding list, toolbar and header settings to
 * the shared link data. FillXmlElement writes each setting as a child element after the base link
 * elements. It leaves out Stretch alignments, empty strings and an empty SettingsViewId, so only
 * values that differ from those defaults are stored. ReadXmlElement scans the children by local
 * name and assigns whatever parses, so omitted values keep the constructor's defaults.
 * CreateReferenceDescription derives the toolbar setting of a ReferenceWindowDescription from
 * ShowToolbar and ToolBarValueChanged.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class LinkToManyDescription : LinkDescription
    {
        public LinkToManyDescription()
        {
            // Stretch is the value left unwritten, so it is also the value a new description starts with.
            ButtonTextHAligment = Dialogs.HorizontalAlignment.Stretch;
            ButtonTextVAligment = Dialogs.VerticalAlignment.Stretch;
        }

        public const string ShowChildComplexLinksString = "ShowChildComplexLinks";

        public const string ButtonToTextDistanceString = "ButtonToTextDistance";

        public const string ButtonTextHAligmentString = "ButtonTextHAligment";

        public const string ButtonTextVAligmentString = "ButtonTextVAligment";

        public const string ReadOnlyStatusString = "ReadOnlyStatus";

        public const string AlwaysShowCreateCommandString = "AlwaysShowCreateCommand";

        public const string ShowCounterString = "ShowCounter";

        public const string UserContextString = "UserContext";

        /// <summary>
        /// Показывать панель инструментов с кнопками списка связи
        /// </summary>
        public const string ShowToolBarString = "ShowToolbar";

        public const string ToolBarValueChangedString = "ToolBarValueChanged";

        public const string SettingsViewIdString = "SettingsViewId";

        public const string ContextFilterString = "ContextFilter";

        /// <summary>
        /// Показывать свойство "Множественное отношение" в случае, когда эта связь является сложной.
        /// </summary>
        public bool ShowChildComplexLinks { get; set; }

        /// <summary>
        /// Показывать панель инструментов с кнопками списка связи
        /// </summary>
        public bool ShowToolbar { get; set; }

        /// <summary>
        /// Растояние между кнопкой и текстом заголовка группы
        /// </summary>
        public int ButtonToTextDistance { get; set; }

        /// <summary>
        /// Read by CreateReferenceDescription: while ShowToolbar is false, a false value here still
        /// lets the reference window show its toolbar.
        /// </summary>
        public bool ToolBarValueChanged { get; set; }

        /// <summary>
        /// Выравнивание заголовка добавленной группы
        /// </summary>
        public Dialogs.HorizontalAlignment ButtonTextHAligment { get; set; }

        /// <summary>
        /// Выравнивание заголовка добавленной группы
        /// </summary>
        public Dialogs.VerticalAlignment ButtonTextVAligment { get; set; }

        public int ReadOnlyStatus { get; set; }

        /// <summary>
        /// Всегда показывать команду добавления объекта в панели инструментов.
        /// </summary>
        public bool AlwaysShowCreateCommand { get; set; }

        /// <summary>
        /// отображать в заголовке групп связей количество связанных объектов
        /// </summary>
        public bool ShowCounter { get; set; }

        /// <summary>
        /// Пользовательский контекст для более точной настройки представления
        /// </summary>
        public string UserContext { get; set; }

        /// <summary>
        /// ИД представления настроек списка связи.
        /// </summary>
        public Guid SettingsViewId { get; set; }

        /// <summary>
        /// фильтрация объектов перед селекцией
        /// </summary>
        public string ContextFilter { get; set; }

        /// <summary>
        /// Written as the LinkType attribute, which the parser's ToMany case uses to create this
        /// class.
        /// </summary>
        protected override string XmlLinkType => ToManyString;

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);
            element.Add(new XElement(ShowChildComplexLinksString, this.ShowChildComplexLinks));
            element.Add(new XElement(ButtonToTextDistanceString, this.ButtonToTextDistance));
            // A non-Stretch alignment is written by its enum member name, which Enum.TryParse
            // reads back.
            if(this.ButtonTextHAligment != Dialogs.HorizontalAlignment.Stretch)
                element.Add(new XElement(ButtonTextHAligmentString, this.ButtonTextHAligment));

            if(this.ButtonTextVAligment != Dialogs.VerticalAlignment.Stretch)
                element.Add(new XElement(ButtonTextVAligmentString, this.ButtonTextVAligment));

            element.Add(new XElement(ReadOnlyStatusString, this.ReadOnlyStatus));
            element.Add(new XElement(AlwaysShowCreateCommandString, this.AlwaysShowCreateCommand));
            element.Add(new XElement(ShowCounterString, this.ShowCounter));
            element.Add(new XElement(ToolBarValueChangedString, this.ToolBarValueChanged));
            element.Add(new XElement(ShowToolBarString, this.ShowToolbar));
            // Null and empty strings are both left out. On read, a missing element leaves
            // UserContext null, so an empty string comes back as null. ContextFilter behaves the
            // same way.
            if (!string.IsNullOrEmpty(this.UserContext))
                element.Add(new XElement(UserContextString, this.UserContext));

            // Guid.Empty counts as not set and is left out; reading then leaves the property at
            // Guid.Empty.
            if (this.SettingsViewId != Guid.Empty)
                element.Add(new XElement(SettingsViewIdString, this.SettingsViewId));

            if (!string.IsNullOrEmpty(this.ContextFilter))
                element.Add(new XElement(ContextFilterString, this.ContextFilter));

        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Every child element is visited, including those the base classes read. Names not
            // listed here are ignored, and when a name repeats, the last value that parses wins.
            foreach (var xItem in element.Elements())
            {
                switch (xItem.Name.LocalName)
                {
                    case ShowChildComplexLinksString:
                        if (bool.TryParse(xItem.Value, out bool showChildComplexLinks))
                            this.ShowChildComplexLinks = showChildComplexLinks;
                        break;
                    case ButtonToTextDistanceString:
                        if (int.TryParse(xItem.Value, out int ButtonToTextDistance))
                            this.ButtonToTextDistance = ButtonToTextDistance;
                        break;
                    case ButtonTextHAligmentString:
                        // Enum.TryParse here is case-sensitive and accepts a member name or a
                        // numeric string. A value it rejects leaves the alignment unchanged.
                        if (Enum.TryParse(xItem.Value, out Dialogs.HorizontalAlignment ButtonTextHAligment))
                            this.ButtonTextHAligment = ButtonTextHAligment;

                        break;
                    case ButtonTextVAligmentString:
                        if (Enum.TryParse(xItem.Value, out Dialogs.VerticalAlignment ButtonTextVAligment))
                            this.ButtonTextVAligment = ButtonTextVAligment;

                        break;
                    case ReadOnlyStatusString:
                        if (int.TryParse(xItem.Value, out int read))
                            this.ReadOnlyStatus = read;

                        break;
                    case AlwaysShowCreateCommandString:
                        if (bool.TryParse(xItem.Value, out bool always))
                            this.AlwaysShowCreateCommand = always;

                        break;
                    case ShowCounterString:
                        if (bool.TryParse(xItem.Value, out bool show))
                            this.ShowCounter = show;

                        break;
                    case ShowToolBarString:
                        if (bool.TryParse(xItem.Value, out bool showToolbar))
                            this.ShowToolbar = showToolbar;

                        break;
                    case ToolBarValueChangedString:
                        if (bool.TryParse(xItem.Value, out bool valueChanged))
                            this.ToolBarValueChanged = valueChanged;

                        break;
                    case SettingsViewIdString:
                        if (Guid.TryParse(xItem.Value, out Guid settingsViewId))
                            this.SettingsViewId = settingsViewId;
                        break;
                    case UserContextString:
                        // Taken as raw text content with no parsing, so an empty element yields an
                        // empty string.
                        this.UserContext = xItem.Value;
                        break;
                    case ContextFilterString:
                        this.ContextFilter = xItem.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// The expression reduces to ShowToolbar || !ToolBarValueChanged. With ShowToolbar false
        /// and ToolBarValueChanged false it gives true; with false and true it gives false; with
        /// ShowToolbar true it gives true whatever the other flag holds. Only ShowToolbar is set,
        /// and every other property keeps the ReferenceWindowDescription default.
        /// </summary>
        public ReferenceWindowDescription CreateReferenceDescription()
        {
            return new ReferenceWindowDescription()
            {
                ShowToolbar = !this.ShowToolbar && !this.ToolBarValueChanged
                              || this.ShowToolbar
                
            };
        }

        public override void CopyFrom(Description description)
        {
            // Runs the base copy first, so the link-level values come from
            // LinkDescription.CopyFrom. When the source is another kind of description, only those
            // base values change.
            base.CopyFrom(description);

            var link = description as LinkToManyDescription;

            if (link == null)
                return;

            this.ShowToolbar = link.ShowToolbar;
            this.ButtonToTextDistance = link.ButtonToTextDistance;
            this.ToolBarValueChanged = link.ToolBarValueChanged;
            this.ButtonTextHAligment = link.ButtonTextHAligment;
            this.ButtonTextVAligment = link.ButtonTextVAligment;
            this.ReadOnlyStatus = link.ReadOnlyStatus;
            this.AlwaysShowCreateCommand = link.AlwaysShowCreateCommand;
            this.ShowCounter = link.ShowCounter;
            this.UserContext = link.UserContext;
            this.SettingsViewId = link.SettingsViewId;
            this.ContextFilter = link.ContextFilter;
        }
    }
}
