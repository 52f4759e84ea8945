/*
 * Exposes the identifier of the current view as a Guid.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
	public interface ICurrentView
	{
		Guid CurrentViewId { get; }
	}
}
