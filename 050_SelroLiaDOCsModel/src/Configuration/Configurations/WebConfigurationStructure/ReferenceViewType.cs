namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    
    
    /// <summary>
    /// Задает вид отображения справочника.
    /// </summary>
    public enum ReferenceViewType
    {
        /// <summary>
        /// По умолчанию.
        /// </summary>
        Default,
        
        /// <summary>
        /// Дерево.
        /// </summary>
        Tree,
        
        /// <summary>
        /// Грид.
        /// </summary>
        Grid,
        
        /// <summary>
        /// Обозреватель.
        /// </summary>
        Explorer
    }
}
