/*
 * Key gesture with its wrapped object, display text, key as an int, and modifiers.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Inputs;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI
{
	public interface IKeyGesture
	{
		object Value { get; }
		string DisplayString { get; }
		int Key { get; }
		KeyModifiers Modifiers { get; }
	}
}
