/*
 * Lists diagram label kinds; members take implicit values 0 through 5.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum LabelKindMode
    {
        MaxValueLabel,
        MinValueLabel,
        OneLabel,
        TwoLabels,
        Value1Label,
        Value2Label,
    }
}
