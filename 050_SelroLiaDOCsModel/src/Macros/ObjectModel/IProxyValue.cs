/*
 * Wrapper that returns its underlying value through GetRealValue.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface IProxyValue
	{
		object GetRealValue();
	}
}
