namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Класс инициализации данных для редактора, позволяющего редактировать значения в колонках по универсальному пути
    /// </summary>
    public class RepositoryItemUniversalPathEditXMLData : SelroliaRepositoryItemXMLData
    {
	    /// <summary>
	    /// InputType stays null by default. The user can change it only when
	    /// AllowUserChangeInputType is true.
	    /// </summary>
	    public RepositoryItemUniversalPathEditXMLData()
	    {
	    }

	    /// <summary>
	    /// Gets or sets a <see cref="System.Boolean"/> value.
	    /// </summary>
	    [DefaultValue(false)]
	    public bool AllowUserChangeInputType { get; set; }

	    /// <summary>
	    /// Gets or sets a <see cref="System.String"/> value.
	    /// </summary>
	    [DefaultValue(null)]
	    public string InputType { get; set; }
    }
}
