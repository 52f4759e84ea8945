/*
 * Type that exposes read-only format settings through an IFormatInfo.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface ISupportFormat
	{
		IFormatInfo Format { get; }
	}
}
