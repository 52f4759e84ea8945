/*
 * Applies the variable changes carried by the current ExitStateContextData. Process-wide changes
 * go to the user variables, and local changes are merged into the active action's stored data.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveActions;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		internal static class Variables
		{
			internal static void Update()
			{
				ExitStateContextData data = EventsManager.EventContext.Data as ExitStateContextData;
				if( data != null )
				{
					Update( data );
				}
			}

			private static void Update( ExitStateContextData data )
			{
				ProcessVariableCollection variableChanges = data.VariableChanges;
				if( variableChanges == null )
				{
					return;
				}

				// SelectChanges for the process runs before HaveChanges is checked, so only
				// changes it selects count.
				variableChanges.SelectChanges( data.ProcessGuid );
				if( variableChanges.HaveChanges )
				{
					data.UserVariables.Update( variableChanges );
				}
			}

			/// <summary>
			/// Returns the saved active action data, or null when there is no exit context or there
			/// are no local changes.
			/// </summary>
			internal static ActiveActionData UpdateLocal( bool useSync = true )
			{
				ExitStateContextData data = EventsManager.EventContext.Data as ExitStateContextData;
				if( data == null )
				{
					return null;
				}

				return UpdateLocal( data, useSync );
			}

			private static ActiveActionData UpdateLocal( ExitStateContextData data, bool useSync = true )
			{
				if( data.LocalVariableChanges.IsNullOrEmpty() )
				{
					return null;
				}

				ActiveActionData activeActionData = null;
				if( useSync )
				{
					// Locks per process and active action Guid, so the read, merge and save of the
					// data happen as one step.
					lock( ProcessStateLocker.GetLockObject( data.ProcessGuid, data.ActiveActionGuid ) )
					{
						activeActionData = SaveLocal( data );
					}
				}
				else
				{
					activeActionData = SaveLocal( data );
				}

				// The local changes are cleared after saving so a second call cannot merge them
				// again.
				data.LocalVariableChanges = null;
				return activeActionData;
			}

			private static ActiveActionData SaveLocal( ExitStateContextData data )
			{
				ActiveActionData activeActionData = data.ActiveAction.GetData();
				// Merges the local changes into the active action's stored variables before saving
				// them back.
				VariableHelper.MergeChangeable( activeActionData.Variables, data.LocalVariableChanges );
				data.ActiveAction.SaveData( activeActionData );
				return activeActionData;
			}
		}
	}
}
