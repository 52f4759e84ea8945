/*
 * Grid length given as a wrapped object, a numeric value and a unit type.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IGridLength
	{
		object GridLength { get; }
		double Value { get; }
		GridUnitType Type { get; }
	}
}
