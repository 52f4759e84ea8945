/*
 * Lists additional custom columns and creates a value calculator for one of them from its Guid and
 * a settings string.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns;
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
	public interface IAdditionalCustomColumnProvider
	{
		IAdditionalCustomColumnInfo[] GetAdditionalColumns();
		IValueCalculator CreateValueCalculator(Guid id, string settings);
	}
}
