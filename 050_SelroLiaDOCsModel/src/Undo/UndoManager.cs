/*
 * Records changes as named undo blocks and replays them backward or forward. Only one block can be
 * open at a time: StartUndoBlock opens it, AddUndoAction and AddUndoActions append to it,
 * EndUndoBlock moves it onto ClosedBlocks, and CancelUndoBlock drops it. Undo moves the newest
 * closed block to RestoredBlocks and Redo moves it back. Starting a block or adding a custom one
 * clears RestoredBlocks, and Saving is true while a block is being undone or redone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Undo
{
	public class UndoManager
	{
		private bool _saving;

		public event UndoManagerActionHandler UndoManagerAction;

		public List<UndoBlockBase> ClosedBlocks { get; private set; }

		public List<UndoBlockBase> RestoredBlocks { get; private set; }
		
		private UndoBlockBase CurrentBlock { get; set; }

		public UndoManager()
		{
			ClosedBlocks = new List<UndoBlockBase>();
			RestoredBlocks = new List<UndoBlockBase>();
			CurrentBlock = null;
		}

		public void SetReference(Reference reference)
		{
			reference.UndoManager = this;
		}

		public bool BlockOpened => CurrentBlock != null;

		internal void AddUndoActions(IEnumerable<UndoAction> actions)
		{
			if (CurrentBlock == null)
				throw new InvalidOperationException("Undo block not opened");

			// Actions are ignored without error when the block does not allow them; the cast
			// expects such a block to be an UndoBlock.
			if (CurrentBlock.AllowAddAction)
				((UndoBlock)CurrentBlock).AddUndoActions(actions);
		}

		internal void AddUndoAction(UndoAction action)
		{
			if (CurrentBlock == null)
				throw new InvalidOperationException("Undo block not opened");

			if (CurrentBlock.AllowAddAction)
				((UndoBlock)CurrentBlock).AddUndoAction(action);
		}

		public void StartUndoBlock(string blockName)
		{
			if (CurrentBlock != null)
				throw new InvalidOperationException("Start undo block error: previous block not closed");

			// Starting new work discards the redo history.
			if (RestoredBlocks.Any())
				RestoredBlocks.Clear();

			CurrentBlock = new UndoBlock(blockName);
		}

		public void EndUndoBlock()
		{
			if (CurrentBlock == null)
				throw new InvalidOperationException("Undo block not opened");

			// A block that cannot close is dropped, yet the UndoBlockClosed event is still raised.
			if (CurrentBlock.CanClose())
			{
				CurrentBlock.Close();
				ClosedBlocks.Add(CurrentBlock);
			}
			
			CurrentBlock = null;
			RaiseAction(UndoManagerEventArgs.ActionType.UndoBlockClosed);
		}

		public void CancelUndoBlock()
		{
			if (CurrentBlock == null)
				throw new InvalidOperationException("Undo block not opened");

			// The block is discarded without raising any event.
			CurrentBlock = null;
		}

		public void Undo()
		{
			if (CurrentBlock != null)
				throw new InvalidOperationException("Undo error: undo block not closed");

			if (!ClosedBlocks.Any())
				return;

			// If block.Undo throws, _saving is reset, both lists stay as they were and no event
			// fires.
			try
			{
				_saving = true;

				var block = ClosedBlocks.Last();
				block.Undo();
				RestoredBlocks.Add(block);
				ClosedBlocks.RemoveAt(ClosedBlocks.Count - 1);
			}
			finally
			{
				_saving = false;
			}

			RaiseAction(UndoManagerEventArgs.ActionType.Undo);
		}

		public void Redo()
		{
			if (CurrentBlock != null)
				throw new InvalidOperationException("Redo error: undo block not closed");

			if (!RestoredBlocks.Any())
				return;

			try
			{
				_saving = true;

				var block = RestoredBlocks.Last();
				block.Redo();
				ClosedBlocks.Add(block);
				RestoredBlocks.RemoveAt(RestoredBlocks.Count - 1);
			}
			finally
			{
				_saving = false;
			}

			RaiseAction(UndoManagerEventArgs.ActionType.Redo);
		}

		/// <summary>
		/// The block is closed and stored at once without ever becoming CurrentBlock, and no event
		/// is raised.
		/// </summary>
		public void CreateCustomUndoBlock(string blockName, Action undoAction, Action redoAction)
		{
			if (CurrentBlock != null)
				throw new InvalidOperationException("Create custom undo block error: previous block not closed");

			RestoredBlocks.Clear();
			
			var block = new CustomUndoBlock(blockName, undoAction, redoAction);
			block.Close();
			
			ClosedBlocks.Add(block);
		}

		public bool Saving => _saving;

		private void RaiseAction(UndoManagerEventArgs.ActionType actionType)
		{
			UndoManagerAction?.Invoke(this, new UndoManagerEventArgs(actionType));
		}
	}

	public class UndoManagerEventArgs
	{
		public enum ActionType
		{
			UndoBlockClosed,
			Undo,
			Redo
		}

		public UndoManagerEventArgs(ActionType actionType)
		{
			Action = actionType;
		}

		public ActionType Action { get; }
	}
}
