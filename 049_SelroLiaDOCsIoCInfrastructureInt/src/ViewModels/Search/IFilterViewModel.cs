/*
 * Filter editing view model with move up and down support. Each edit action, such as adding a term
 * or grouping items, has a matching Can query.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Search
{
	public interface IFilterViewModel : ISupportMoveUpDown
	{
		void AddTerm();
		void RemoveItems();
		void GroupItems();
		void Ungroup();
		void AddRule();

		bool CanAddTerm();
		bool CanRemoveItems();
		bool CanGroupItems();
		bool CanUngroup();
		bool CanAddRule();
	}
}
