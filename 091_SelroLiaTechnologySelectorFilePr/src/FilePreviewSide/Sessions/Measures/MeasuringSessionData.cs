/*
 * Empty SessionData subtype that gives measuring sessions their own data type.
 */
namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide.Sessions.Measures
{
    internal class MeasuringSessionData : SessionData
    {
        public MeasuringSessionData()
        {
        }
    }
}
