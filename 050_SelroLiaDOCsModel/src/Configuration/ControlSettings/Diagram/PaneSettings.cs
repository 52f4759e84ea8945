using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    /// <summary>
    /// Settings for one chart pane. Identity, equality and hashing depend on Id alone.
    /// </summary>
    public class PaneSettings
    {
        /// <summary>
        /// These lists are never read or serialized by this class, and Clone does not copy them.
        /// </summary>
        private List<string> _axisXYTitleAlignmentNames = new();

        /// <summary>
        /// Not copied by Clone.
        /// </summary>
        private List<string> _axisXYDateTimeMeasurementUnitTypeNames = new();

        /// <summary>
        /// Backing fields for the scroll bounds. They hold null instead of blank strings, so blanks
        /// are never serialized.
        /// </summary>
        private string _axisXMinScrollValue;

        /// <summary>
        /// Backing field for AxisXMaxScrollValue. Null means no bound.
        /// </summary>
        private string _axisXMaxScrollValue;

        /// <summary>
        /// Backing field for AxisYMinScrollValue. Null means no bound.
        /// </summary>
        private string _axisYMinScrollValue;

        /// <summary>
        /// Backing field for AxisYMaxScrollValue. Null means no bound.
        /// </summary>
        private string _axisYMaxScrollValue;

        /// <summary>
        /// Constructor values match the DefaultValue attributes, so default panes write none of
        /// these attributes.
        /// </summary>
        public PaneSettings()
        {
            IsAxisXVisible = true;
            IsAxisYVisible = true;
            AxisXGridLinesVisible = true;
            AxisYInterlaced = true;
            // 100 matches DefaultValue(100). Changing one without the other would make values
            // silently drop or reappear on save and load.
            Height = 100;
        }

        /// <summary>Имя панели. </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string Name { get; set; }

        /// <summary>
        /// Id is the pane's identity for Equals and GetHashCode. With no Id set, all panes share
        /// Guid.Empty and compare equal.
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        /// <summary>
        /// IsDefault has no effect on equality.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Высота панели. По умолчанию 100. Недоступно для редактирования, если область панелей
        /// не выходит за пределы диаграммы.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(100)]
        public double Height { get; set; }

        /// <summary>Высота панели. по умолчанию 0</summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public double MirrorHeight { get; set; }

        /// <summary>
        /// This has no XmlAttribute, so XmlSerializer writes it as an element. It is still copied
        /// by Clone.
        /// </summary>
        public string? BackgroundImagePath { get; set; }

        /// <summary> Задает видимость оси X в области панели. </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsAxisXVisible { get; set; }

        /// <summary> Заголовок оси X. </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisXTitleCaption { get; set; }

        /// <summary> Позиция заголовка по горизонтали. </summary>
        [XmlAttribute]
        public TitleAlignmentType AxisXTitleAlignment { get; set; }

        /// <summary> Формат отображения меток оси X. </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisXFormatString { get; set; }

        /// <summary> Тип шага меток оси X. Применяется, если ось X типа DateTime. </summary>
        [XmlAttribute]
        public DateTimeMeasurementUnitType AxisXDateTimeGridAlignment { get; set; }

        /// <summary> Единица измерения меток оси X. Применяется, если ось X типа DateTime. </summary>
        [XmlAttribute]
        public DateTimeMeasurementUnitType AxisXDateTimeMeasureUnit { get; set; }

        /// <summary> Задает видимость оси Y в области панели. </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsAxisYVisible { get; set; }

        /// <summary> Заголовок оси Y. </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisYTitleCaption { get; set; }

        /// <summary> Позиция заголовка по вертикали. </summary>
        [XmlAttribute]
        public TitleAlignmentType AxisYTitleAlignment { get; set; }

        /// <summary> Формат отображения меток оси Y. </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisYFormatString { get; set; }

        /// <summary> Тип шага меток оси Y. Применяется, если ось Y типа DateTime. </summary>
        [XmlAttribute]
        public DateTimeMeasurementUnitType AxisYDateTimeGridAlignment { get; set; }

        /// <summary> Единица измерения меток оси Y. Применяется, если ось Y типа DateTime. </summary>
        [XmlAttribute]
        public DateTimeMeasurementUnitType AxisYDateTimeMeasureUnit { get; set; }

        /// <summary> Показывать основные линии сетки оси X. </summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool AxisXGridLinesVisible { get; set; }

        /// <summary> Показывать дополнительные линии сетки оси X. </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AxisXGridLinesMinorVisible { get; set; }

        /// <summary> Чередование фона. </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AxisXInterlaced { get; set; }

        /// <summary>
        /// Минимальное значение прокручиваемой области.
        /// Значение работает только тогда, когда присутствует скроллинг по оси Х(вертикальный).
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisXMinScrollValue
        {
            get => _axisXMinScrollValue;
            set
            {
                // Blank or whitespace-only input becomes null, so "" and "  " both mean no bound
                // and are omitted from XML.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                // The equality check only skips a redundant store. Nothing else happens on a
                // change.
                if (_axisXMinScrollValue == value)
                {
                    return;
                }

                _axisXMinScrollValue = value;
            }
        }

        /// <summary>
        /// Максимальное значение прокручиваемой области.
        /// Значение работает только тогда, когда присутствует скроллинг по оси Х(вертикальный).
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisXMaxScrollValue
        {
            get => _axisXMaxScrollValue;
            set
            {
                // Whitespace normalization, same as for the minimum.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                // A redundant assignment returns early. No side effects follow.
                if (_axisXMaxScrollValue == value)
                {
                    return;
                }

                _axisXMaxScrollValue = value;
            }
        }

        /// <summary>
        /// Показывать основные линии сетки оси Y. Отображение линии сетки включается только, если
        /// во входном XML файле отображение линии сетки было включено.
        /// Несоответствие линии сетки может возникнуть при создании нового отчета и ручным сохранением
        /// XML файла.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AxisYGridLinesVisible { get; set; }

        /// <summary> Показывать дополнительные линии сетки оси Y. </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool AxisYGridLinesMinorVisible { get; set; }

        /// <summary>Чередование фона.</summary>
        [XmlAttribute]
        [DefaultValue(true)]
        public bool AxisYInterlaced { get; set; }

        /// <summary>
        /// Минимальное значение прокручиваемой области.
        /// Значение работает только тогда, когда присутствует скроллинг по оси Y(горизонтальный).
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisYMinScrollValue
        {
            get => _axisYMinScrollValue;
            set
            {
                // Blank input becomes null, so "" and "  " mean no bound.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                // Assigning the same value returns early.
                if (_axisYMinScrollValue == value)
                {
                    return;
                }

                _axisYMinScrollValue = value;
            }
        }

        /// <summary>
        /// Максимальное значение прокручиваемой области.
        /// Значение работает только тогда, когда присутствует скроллинг по оси Y(горизонтальный).
        /// </summary>
        [XmlAttribute]
        [DefaultValue(null)]
        public string AxisYMaxScrollValue
        {
            get => _axisYMaxScrollValue;
            set
            {
                // Whitespace normalization, same as for the minimum.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                // A redundant assignment returns early.
                if (_axisYMaxScrollValue == value)
                {
                    return;
                }

                _axisYMaxScrollValue = value;
            }
        }

        /// <summary>
        /// Shallow field copy. The two private string lists are not copied. The clone has the same
        /// Id, so it is Equal to the original.
        /// </summary>
        public PaneSettings Clone()
        {
            // New settings added to this class must also be added here, or clones will drop them.
            return new PaneSettings()
            {
                Name = Name,
                Id = Id,
                IsDefault = IsDefault,
                Height = Height,
                MirrorHeight = MirrorHeight,
                IsAxisXVisible = IsAxisXVisible,
                AxisXTitleCaption = AxisXTitleCaption,
                AxisXTitleAlignment = AxisXTitleAlignment,
                AxisXFormatString = AxisXFormatString,
                AxisXDateTimeGridAlignment = AxisXDateTimeGridAlignment,
                AxisXDateTimeMeasureUnit = AxisXDateTimeMeasureUnit,
                AxisXGridLinesVisible = AxisXGridLinesVisible,
                AxisXGridLinesMinorVisible = AxisXGridLinesMinorVisible,
                AxisXInterlaced = AxisXInterlaced,
                AxisXMinScrollValue = AxisXMinScrollValue,
                AxisXMaxScrollValue = AxisXMaxScrollValue,
                IsAxisYVisible = IsAxisYVisible,
                AxisYTitleCaption =AxisYTitleCaption,
                AxisYTitleAlignment = AxisYTitleAlignment,
                AxisYFormatString = AxisYFormatString,
                AxisYDateTimeGridAlignment = AxisYDateTimeGridAlignment,
                AxisYDateTimeMeasureUnit = AxisYDateTimeMeasureUnit,
                AxisYGridLinesVisible = AxisYGridLinesVisible,
                AxisYGridLinesMinorVisible = AxisYGridLinesMinorVisible,
                AxisYInterlaced = AxisYInterlaced,
                AxisYMinScrollValue = AxisYMinScrollValue,
                AxisYMaxScrollValue = AxisYMaxScrollValue,
                BackgroundImagePath = BackgroundImagePath
            };
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The hash uses only Id, matching Equals. Changing Id while the pane sits in a hashed
            // collection makes it unfindable.
            return Id.GetHashCode();
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Any object that is not a PaneSettings, including null, is unequal.
            if (obj is not PaneSettings panel)
            {
                return false;
            }

            // Panes with equal Ids are equal even when every other setting differs.
            return panel.Id == Id;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Returns the pane name, which may be null.
            return Name;
        }
    }
}
