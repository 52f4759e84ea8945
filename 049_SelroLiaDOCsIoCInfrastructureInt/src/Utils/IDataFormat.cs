/*
 * Data format exposed as a wrapped object together with its name.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils
{
	public interface IDataFormat
	{
		object Value { get; }
		string Name { get; }
	}
}
