using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    /// <summary>
    /// Настройки заголовка (титра) диаграммы.
    /// </summary>
    /// <remarks>
    /// Written from DiagramSettings, which keeps the titles as an XmlArray; a title is docked to a
    /// side of the chart (<see cref="TitleDock"/>), aligned along it
    /// (<see cref="TitleAlignmentType"/>) and may belong to a pane group or a legend
    /// (<see cref="TitleLinkType"/>).
    /// </remarks>
    public class TitleSettings
    {
        public TitleSettings()
        {
            IsVisible = true;
            Dock = TitleDock.Top;
            Alignment = TitleAlignmentType.Center;
        }

        /// <summary>Идентификатор заголовка.</summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>Текст заголовка.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Text { get; set; }

        /// <summary>Отображать заголовок.</summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsVisible { get; set; }

        /// <summary>Сторона диаграммы, к которой прикреплён заголовок.</summary>
        [XmlAttribute]
        [DefaultValue(TitleDock.Top)]
        public TitleDock Dock { get; set; }

        /// <summary>Выравнивание заголовка.</summary>
        [XmlAttribute]
        [DefaultValue(TitleAlignmentType.Center)]
        public TitleAlignmentType Alignment { get; set; }

        /// <summary>К чему относится заголовок: к группе или к легенде.</summary>
        [XmlAttribute]
        public TitleLinkType LinkType { get; set; }

        /// <summary>Имя группы или легенды, к которой относится заголовок; null - ко всей диаграмме.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string LinkName { get; set; }

        public TitleSettings Clone()
        {
            return (TitleSettings)MemberwiseClone();
        }
    }
}
