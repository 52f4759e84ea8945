/*
 * Identifies an additional custom column by Guid and gives a type name string.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
	public interface IAdditionalCustomColumnInfo
	{
		Guid Id { get; }
		string TypeName { get; }
	}
}
