/*
 * Moves data objects up or down: CanMove checks one direction, and Move returns a read-only
 * collection of data object view models.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Access;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands
{
	public interface ISupportMoveUpDown
	{
		AccessCommand[] GetAccesses(CancellationToken cancellationToken);

		bool CanMove(bool up, CancellationToken cancellationToken);

		IReadOnlyCollection<IDataObjectViewModel> Move(bool up);
	}
}
