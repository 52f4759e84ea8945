namespace SelroLia.Reporting.CAD.Output
{
    /// <summary> Описывает клетку шаблона. </summary>
    public class TagInfo
    {
        /// <summary> Индекс таблицы, которой соответствует клетка. </summary>
        public int TemplateIndex;
        /// <summary> Индекс колонки. </summary>
        public uint CellIndex;
    }
}
