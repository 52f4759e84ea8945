/*
 * Read-only access to a reference parameter group and a server connection.
 */
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Columns
{
	public interface IValueCalculatorFactory 
	{
		ParameterGroup ReferenceGroup { get; }

		ServerConnection Connection { get; }
	}
}
