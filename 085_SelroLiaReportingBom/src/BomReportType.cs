namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Тип рабочего набора данных для состава.
    /// </summary>
    public enum BomReportType
    {
        /// <summary>
        /// Values are numbered explicitly so stored settings keep meaning when members change.
        /// </summary>
        Single = 0,
        GroupFormA = 1,
        GroupFormB = 2,
        GroupFormV = 3,
        GroupFormABasePosition = 4,
    }
}
