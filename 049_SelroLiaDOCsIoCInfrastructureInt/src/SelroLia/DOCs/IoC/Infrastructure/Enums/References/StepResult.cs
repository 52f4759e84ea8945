/*
 * Two-valued step outcome, where Ok is 0 and Error is 1.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Enums.References
{
	public enum StepResult
	{
		Ok,
		Error
	}
}
