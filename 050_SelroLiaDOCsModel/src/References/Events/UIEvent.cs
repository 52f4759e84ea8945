/*
 * An event subtype whose internal constructor passes its numeric id, name and GUID unchanged to
 * the base event.
 */
using System;

namespace SelroLia.DOCs.Model.References.Events
{
	public class UIEvent : ParameterGroupEvent
	{
		internal UIEvent(int id, string name, Guid guid) : base(id, name, guid)
		{
		}
	}
}
