/*
 * Lists 2D XY series kinds in declaration order, grouped as areas (0 to 7), bars (8 to 14), lines
 * (15 to 20), points and financial kinds. This runs up to CandleStick at 24. Inserting a member
 * inside any group shifts the values of every member after it.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    public enum SeriesXY2DType
    {
        //areas
        Area,
        AreaStacked,
        AreaFullStacked,
        AreaStep,
        RangeArea,
        SplineArea,
        SplineAreaStacked,
        SplineAreaFullStacked,
        //bars
        BarStacked,
        BarFullStacked,
        BarSideBySide,
        BarSideBySideStacked,
        BarSideBySideFullStacked,
        RangeBarSideBySide,
        RangeBarOverlapped,
        //lines
        Line,
        LineStacked,
        LineFullStacked,
        LineStep,
        LineScatter,
        Spline,
        //points
        Bubble,
        Point,
        //financial-areas
        Stock,
        CandleStick
    }
}
