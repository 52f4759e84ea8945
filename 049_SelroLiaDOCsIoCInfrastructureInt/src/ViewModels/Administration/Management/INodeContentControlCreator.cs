/*
 * Builds a control for a given node; both the node and the control are untyped objects.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Management
{
	public interface INodeContentControlCreator
	{
		object CreateControl(object node);
	}
}
