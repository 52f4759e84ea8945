/*
 * Converts a value to the requested target type and returns an untyped object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils
{
	public interface IDisplayValueConverter
	{
		object Convert(object value, Type targetType);
	}
}
