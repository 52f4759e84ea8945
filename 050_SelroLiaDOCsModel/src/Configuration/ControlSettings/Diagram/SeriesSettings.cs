using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    /// <summary>
    /// Настройки одного графика (серии) диаграммы.
    /// </summary>
    /// <remarks>
    /// Written from DiagramSettings, which keeps the series as an XmlArray next to its panes,
    /// titles and legends; only what the model's own diagram types name is kept: where the points
    /// come from (a reference or a formula, <see cref="SeriesComputationType"/>), the parameters
    /// read for the argument and the values, the pane and legend it is shown on, and its labels.
    /// Identity is <see cref="Id"/>, as for <see cref="PaneSettings"/>.
    /// </remarks>
    public class SeriesSettings
    {
        public SeriesSettings()
        {
            IsVisible = true;
        }

        /// <summary>Идентификатор графика.</summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>Имя графика.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name { get; set; }

        /// <summary>Отображать график.</summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsVisible { get; set; }

        /// <summary>Панель, на которой отображается график (<see cref="PaneSettings.Id"/>).</summary>
        [XmlAttribute]
        public Guid PaneId { get; set; }

        /// <summary>Имя легенды, в которой отображается график; null - легенда по умолчанию.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string LegendName { get; set; }

        /// <summary>Способ получения точек графика.</summary>
        [XmlAttribute]
        public SeriesComputationType ComputationType { get; set; }

        /// <summary>Справочник, объекты которого дают точки графика.</summary>
        [XmlAttribute]
        public Guid Reference { get; set; }

        /// <summary>Фильтр объектов справочника.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Filter { get; set; }

        /// <summary>Формула вычисления точек, если <see cref="ComputationType"/> - Formula.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Formula { get; set; }

        /// <summary>Путь к параметру аргумента.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string ArgumentParameter { get; set; }

        /// <summary>Тип данных аргумента.</summary>
        [XmlAttribute]
        public ParameterDataType ArgumentDataType { get; set; }

        /// <summary>Путь к параметру значения.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string ValueParameter { get; set; }

        /// <summary>Тип данных значения.</summary>
        [XmlAttribute]
        public ParameterDataType ValueDataType { get; set; }

        /// <summary>Функция агрегации значений точек с одинаковым аргументом.</summary>
        [XmlAttribute]
        public SummaryAggregationFunctionType AggregationFunction { get; set; }

        /// <summary>Показывать подписи точек.</summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool LabelsVisible { get; set; }

        /// <summary>Содержимое подписей точек.</summary>
        [XmlAttribute]
        public LabelViewMode LabelViewMode { get; set; }

        /// <summary>Формат подписей точек.</summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string LabelFormatString { get; set; }

        public SeriesSettings Clone()
        {
            return (SeriesSettings)MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is SeriesSettings other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
