/*
 * Settings for one legend, all serialized as XML attributes. The constructor makes the legend
 * visible at the outside right, aligned to the top and laid out vertically, while Name stays null.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types;
using SelroLia.DOCs.Model.Configuration.Dialogs;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram
{
    public class LegendSettings
    {
        public LegendSettings()
        {
            HorizontalPosition = HorizontalPositionType.RightOutside;
            VerticalPosition = VerticalPositionType.Top;
            Orientation = LegendOrientation.Vertical;
            IsLegendVisible = true;
        }

        [XmlAttribute]
        public bool IsLegendVisible { get; set; }

        [XmlAttribute]
        [DefaultValue(null)]
        public string Name { get; set; }

        [XmlAttribute]
        public HorizontalPositionType HorizontalPosition { get; set; }

        [XmlAttribute]
        public VerticalPositionType VerticalPosition { get; set; }

        [XmlAttribute]
        public LegendOrientation Orientation { get; set; }

        /// <summary>
        /// The constructor does not set this, so a new legend starts with the enum's zero value.
        /// </summary>
        [XmlAttribute]
        public LegendMarkerMode LegendMarkerMode { get; set; }
    }
}
