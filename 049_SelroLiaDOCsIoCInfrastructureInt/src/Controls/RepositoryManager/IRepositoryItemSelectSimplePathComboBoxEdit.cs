/*
 * Repository item that carries a settable parameter group for its reference and reports a control
 * name.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemSelectSimplePathComboBoxEdit : IRepositoryItem
	{
		string GetControlName();
		ParameterGroup ReferenceGroup { get; set; }
	}
}
