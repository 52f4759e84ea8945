/*
 * Pairs a CanStepOut query with a StepOut action, and neither takes arguments.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References
{
	public interface IStepOutManager
	{
		bool CanStepOut();
		void StepOut();
	}
}
