using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание группы элементов управления, каждый из которых представляет собой области, объединенные в полку.
    /// </summary>
    public class TabbedGroupDescription : BaseItemDescription
    {
        /// <summary>
        /// Тэг элемента-tabbed документного окна в xml-описании размещения элементов управления.
        /// </summary>
        public const string TabbedGroupString = "TabbedGroup";

        /// <summary>
        /// Тэг ориентации элементов для выбора страницы tabbed mdi ( SelroLia.DOCs.MDI.TabbedGroup.TabsOrientation ) 
        /// в xml-описании размещения элементов управления.
        /// </summary>
        public const string TabsOrientationString = "TabsOrientation";

        /// <summary>
        /// Тэг расположение элементов для выбора страницы tabbed mdi ( SelroLia.DOCs.MDI.TabbedGroup.Location ) в xml-описании размещения элементов управления.
        /// </summary>
        public const string TabsLocationString = "TabsLocation";

        /// <summary>
        /// Тэг переноса областей из tabbed документного окна на другую строку в xml-описании размещения элементов управления.
        /// </summary>
        public const string MultilineTabsString = "MultilineTabs";

        /// <summary>
        /// Отступ контента внутри tabged групп.
        /// </summary>
        public Padding Padding { get; set; }

        /// <summary>
        /// Отступы для групп с вкладками.
        /// </summary>
        public Padding Margin { get; set; }

        /// <summary>
        /// Конструктор TabbedGroupDescription.
        /// </summary>
        public TabbedGroupDescription()
        {
            Tabs = new List<GroupDescription>();
        }

        /// <summary>
        /// Получает страницы для tabbed.
        /// </summary>
        public List<GroupDescription> Tabs { get; private set; }

        /// <summary>
        /// Ориентация элементов для выбора страницы tabbed mdi.
        /// </summary>
        public TabOrientation TabsOrientation { get; set; }

        /// <summary>
        /// Расположение элементов для выбора страницы tabbed mdi.
        /// </summary>
        public Location TabsLocation { get; set; }

        /// <summary>
        /// Перенос областей из tabbed документного окна на другую строку.
        /// </summary>
        public DefaultBoolean MultilineTabs { get; set; }

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, TabbedGroupString));
        }

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Settings left at Default are not written, and on read a missing element leaves the
            // property unchanged.
            if (TabsOrientation != TabOrientation.Default)
                element.Add(new XElement(TabsOrientationString, TabsOrientation));
            if (TabsLocation != Location.Default)
                element.Add(new XElement(TabsLocationString, TabsLocation));
            if (MultilineTabs != DefaultBoolean.Default)
                element.Add(new XElement(MultilineTabsString, MultilineTabs));

            // Each tab is written as a nested child element after the tab settings. Its position
            // in the list decides its order in the XML.
            foreach (var t in Tabs)
                element.Add(t.GetXmlElement());
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент .</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Only the tab settings are read here. The nested tab elements do not match any case
            // and are skipped.
            foreach (var subElement in element.Elements())
            {
                switch (subElement.Name.LocalName)
                {
                    case TabsOrientationString:
                    {
                        TabOrientation value;
                        if (Enum.TryParse(subElement.Value, out value))
                            TabsOrientation = value;
                        break;
                    }
                    case TabsLocationString:
                    {
                        Location value;
                        if (Enum.TryParse(subElement.Value, out value))
                            TabsLocation = value;
                        break;
                    }
                    case MultilineTabsString:
                    {
                        DefaultBoolean value;
                        if (Enum.TryParse(subElement.Value, out value))
                            MultilineTabs = value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Копирует настройки из другого описания.
        /// </summary>
        /// <param name="description">Описание элемента управления, из которого следует скопировать настройки.</param>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // Only the tab settings, Padding and Margin are copied here. The Tabs list of this
            // description is left as it is.
            if (!(description is TabbedGroupDescription tabbedGroupDescription))
                return;

            TabsOrientation = tabbedGroupDescription.TabsOrientation;
            TabsLocation = tabbedGroupDescription.TabsLocation;
            MultilineTabs = tabbedGroupDescription.MultilineTabs;
            Padding = tabbedGroupDescription.Padding;
            Margin = tabbedGroupDescription.Margin;
        }
    }
}
