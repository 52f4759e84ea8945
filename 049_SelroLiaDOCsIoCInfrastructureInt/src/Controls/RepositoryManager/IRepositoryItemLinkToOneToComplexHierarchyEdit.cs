/*
 * Repository item that carries a settable parameter group as its link group.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemLinkToOneToComplexHierarchyEdit : IRepositoryItem
	{
		ParameterGroup LinkGroup { get; set; }
	}
}
