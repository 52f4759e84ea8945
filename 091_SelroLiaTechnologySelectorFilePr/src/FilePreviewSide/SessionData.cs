namespace SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide
{
    /// <summary>
    /// Данные для привязки к сессии в коллекции <see cref="SessionCollection" />.
    /// </summary>
    internal abstract class SessionData
    {
        protected SessionData()
        {
        }
    }
}
