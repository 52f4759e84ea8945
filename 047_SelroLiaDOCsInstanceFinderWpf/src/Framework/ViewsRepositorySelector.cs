/*
 * Selects the registered view template for a data item's runtime type, null for a null item.
 * SearchByBaseType turns on the base-type fallback.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
	public class ViewsRepositorySelector : DataTemplateSelector
	{
		public bool SearchByBaseType { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (item == null)
			{
				return null;
			}
			return ViewsRepository.GetTemplate(item.GetType(), SearchByBaseType);
		}
	}
}
