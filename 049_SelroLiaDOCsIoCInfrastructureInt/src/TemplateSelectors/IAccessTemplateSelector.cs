/*
 * Template selector given a server connection through Initialize, with a settable temporary-value
 * flag.
 */
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.TemplateSelectors
{
	public interface IAccessTemplateSelector
	{
		bool AllowTemporaryValue { get; set; }

		void Initialize(ServerConnection connection);
	}
}
