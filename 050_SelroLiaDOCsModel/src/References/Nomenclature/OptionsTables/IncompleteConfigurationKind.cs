namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    /// <summary>
    /// Вид неполной (логически несогласованной) комплектации.
    /// </summary>
    public enum IncompleteConfigurationKind
    {
        /// <summary>
        /// Колонка.
        /// На одном исполнении выставлены взаимоисключающие отметки.
        /// </summary>
        Column,

        /// <summary>
        /// Строка.
        /// На одном варианте присутствуют взаимоисключающие отметки.
        /// </summary>
        Row
    }
}
