/*
 * Exposes a wrapped data template as an untyped Value object.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IDataTemplate
	{
		object Value { get; }
	}
}
