namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    /// <summary>
    /// Before is pinned at 100 and After follows as 101. ComparisonOperatorType runs from 0 to well
    /// under 100, so the two ranges never overlap.
    /// </summary>
    public enum ComparisonOperatorTypeExt
    {
        /// <summary>
        /// до
        /// </summary>
        Before = 100,

        /// <summary>
        /// после
        /// </summary>
        After
    }
}
