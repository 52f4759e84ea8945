namespace SelroLia.DOCs.Model.Plugins
{
	/// <summary>
	/// Представление модели (ModelGraphics, ModelAnalies ...), которое библиотека плагинов может
	/// настроить при его создании (<see cref="IPluginLibrary.OnCreatingVisualRepresentation"/>).
	/// </summary>
	public interface IModelVisualRepresentation
	{
	}
}
