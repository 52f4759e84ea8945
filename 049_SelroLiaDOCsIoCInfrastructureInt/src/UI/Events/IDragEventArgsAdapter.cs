/*
 * Wraps an underlying drag event, which it keeps as Adaptee. It exposes effects as an
 * InsertAction, data as an IDataObject, key modifiers and a Handled flag. It also gives a
 * Position, and GetPosition relative to a given object.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Inputs;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI.Events
{
	public interface IDragEventArgsAdapter
	{
		object Adaptee { get; }

		InsertAction DragEffects { get; set; }
		IDataObject Data { get; }
		KeyModifiers KeyModifiers { get; }
		bool Handled { get; set; }

		Point GetPosition(object relativeTo);
		Point Position { get; }
	}
}
