/*
 * Display value conversion that also receives the sender object.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils
{
	public interface IUIObjectDisplayValueConverter
	{
		object Convert(object sender, object value, Type targetType);
	}
}
