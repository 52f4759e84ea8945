/*
 * Declares a report provider that is initialized with an owning layout view model and
 * ReferenceObjectWithLink objects, and fills report commands into a bar's command list.
 * GetSelectedObjects maps selected view models to the same ReferenceObjectWithLink type that
 * Initialize takes.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface IReportProvider
	{
		void Initialize(ILayoutViewModel owner, ReferenceObjectWithLink[] objects, CancellationToken cancellationToken);

		void FillCommands(ICommandsList commands, ICommandCollection parentCommand, BarType barType, CancellationToken cancellationToken);

		ReferenceObjectWithLink[] GetSelectedObjects(IReferenceObjectViewModel[] selectedObjects);
	}
}
