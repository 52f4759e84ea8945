namespace SelroLia.DOCs.Model.DataExchange
{
    /// <summary>
    /// Reports import progress; its counts are long, wider than ExportCallback's int counts.
    /// </summary>
    public delegate bool ImportCallback(string[] messages, long counter, long totalCount);
}
