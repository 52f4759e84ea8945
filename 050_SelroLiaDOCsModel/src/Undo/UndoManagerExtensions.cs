/*
 * Runs a delegate inside an undo block, opening a block only when none is open, so nested calls
 * join the caller's block. The overloads without a token pass CancellationToken.None, and the
 * argument overload wraps the call in a closure. On success, a block this call opened is ended, or
 * cancelled if the token was cancelled. On an exception, any open block is cancelled and the
 * exception is rethrown. A null manager just runs the delegate.
 */
using System;
using System.Threading;

namespace SelroLia.DOCs.Model.Undo
{
	public static class UndoManagerExtensions
	{
		public static T RunOperationWithUndo<T, TArg>(this UndoManager undoManager, string blockName, Func<TArg, T> operation, TArg arg)
		{
			return RunOperationWithUndo(undoManager, blockName, () => operation(arg));
		}

		public static T RunOperationWithUndo<T>(this UndoManager undoManager, string blockName, Func<T> operation)
		{
			return RunOperationWithUndo(undoManager, blockName, CancellationToken.None, operation);
		}

		public static T RunOperationWithUndo<T>(this UndoManager undoManager, string blockName, CancellationToken token, Func<T> operation)
		{
			if (undoManager == null)
				return operation();
			
			try
			{
				// Only the call that opened the block may end it; inner calls leave it to the
				// outermost caller.
				var ownsBlock = !undoManager.BlockOpened;
				if (ownsBlock)
					undoManager.StartUndoBlock(blockName);

				var result = operation();

                // BlockOpened is checked again because the operation itself may have closed the
                // block.
                if (ownsBlock && undoManager.BlockOpened)
                {
					// The token is checked only after the operation finishes; it is never passed
					// to the operation.
					if (token.IsCancellationRequested)
						undoManager.CancelUndoBlock();
					else
						undoManager.EndUndoBlock();
				}
					
				return result;
			}
			catch
			{
				// This cancels whatever block is open, including one opened by an outer caller.
				if (undoManager.BlockOpened)
					undoManager.CancelUndoBlock();
					
				throw;
			}
		}

		public static void RunOperationWithUndo(this UndoManager undoManager, string blockName, Action operation)
		{
			RunOperationWithUndo(undoManager, blockName, CancellationToken.None, operation);
		}

		public static void RunOperationWithUndo(this UndoManager undoManager, string blockName, CancellationToken token, Action operation)
		{
			if (undoManager == null)
			{
				operation();
				return;
			}
			
			try
			{
				var ownsBlock = !undoManager.BlockOpened;
				if (ownsBlock)
					undoManager.StartUndoBlock(blockName);

				operation();

				// Same ownership and cancellation rules as the generic overload.
				if (ownsBlock && undoManager.BlockOpened)
				{
					if (token.IsCancellationRequested)
						undoManager.CancelUndoBlock();
					else
						undoManager.EndUndoBlock();
				}
			}
			catch
			{
				if (undoManager.BlockOpened)
					undoManager.CancelUndoBlock();
					
				throw;
			}
		}
	}
}
