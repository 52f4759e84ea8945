using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.NavigationPanel
{
	/// <summary>
	/// Тип класса ссылки "Навигационная панель".
	/// </summary>
	public class NavigationPanelType : ClassObject
	{
		internal NavigationPanelType(NavigationPanelTypes owner) : base(owner) { }

		/// <summary>
		/// Тип "Ярлык" или унаследованный от него.
		/// </summary>
		public bool IsShortcut => IsInherit(NavigationPanelTypes.Keys.Shortcut);

		public new NavigationPanelTypes Classes => (NavigationPanelTypes)base.Classes;
	}
}
