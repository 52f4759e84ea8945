/*
 * Serializable states of an undo block, tagged 0 to 2, plus the handler delegate for undo manager
 * events.
 */
using System;
using SelroLia.DOCs.Common.Serialization;

namespace SelroLia.DOCs.Model.Undo
{
	[Serializable]
	public enum BlockState
	{
		[SerializationTag(0)]
		Opened,

		[SerializationTag(1)]
		Closed,

		[SerializationTag(2)]
		Restored,
	}

	public delegate void UndoManagerActionHandler(object sender, UndoManagerEventArgs args);
}
