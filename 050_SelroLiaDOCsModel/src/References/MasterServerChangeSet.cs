/*
 * Moves reference objects to another master server. Change and ChangeAsync first call TryPrepare,
 * which works out the new server id and keeps only the objects whose value differs. Then the first
 * kept object's connection must allow the change-master-server command. Desktop objects not
 * checked out by the current user get their in-memory master server id cleared and are checked
 * out. Every kept object then gets the new id and its changes are ended. The checked-out objects
 * are checked in last with the comment.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	internal static class MasterServerChangeSet
	{
		public static void Change(IReadOnlyCollection<ReferenceObject> objects, ReferenceObject masterServer, string comment)
		{
			if (objects.IsNullOrEmptyReadOnlyCollection() || !TryPrepare(objects, masterServer, out var newValue, out var changingObjects, out var desktopObjects))
			{
				return;
			}

			if (!AccessRights.IsCommandAllowed(changingObjects[0].Reference.Connection, AccessType.System.ObjectChangeMasterServer))
			{
				throw new InvalidOperationException(Strings.Messages.NoAccessObjectChangeMasterServer);
			}

			if (desktopObjects.Count > 0)
			{
				ResetMasterServer(desktopObjects);

				Desktop.Desktop.CheckOut(desktopObjects, false);
			}

			SetMasterServer(changingObjects, newValue);

			Reference.EndChanges(changingObjects);

			// Check-in comes after EndChanges so the saved values are checked in; a null comment
			// becomes an empty string.
			if (desktopObjects.Count > 0)
			{
				Desktop.Desktop.CheckIn(desktopObjects, comment ?? string.Empty, false);
			}
		}

		public static async ValueTask ChangeAsync(IReadOnlyCollection<ReferenceObject> objects, ReferenceObject masterServer, string comment, CancellationToken token)
		{
			if (objects.IsNullOrEmptyReadOnlyCollection() || !TryPrepare(objects, masterServer, out var newValue, out var changingObjects, out var desktopObjects))
			{
				return;
			}

			if (!await AccessRights.IsCommandAllowedAsync(changingObjects[0].Reference.Connection, AccessType.System.ObjectChangeMasterServer, token).ConfigureAwait(false))
			{
				throw new InvalidOperationException(Strings.Messages.NoAccessObjectChangeMasterServer);
			}

			if (desktopObjects.Count > 0)
			{
				ResetMasterServer(desktopObjects);

				await Desktop.Desktop.CheckOutAsync(desktopObjects, false, token).ConfigureAwait(false);
			}

			SetMasterServer(changingObjects, newValue);

			await Reference.EndChangesAsync(changingObjects, token).ConfigureAwait(false);

			if (desktopObjects.Count > 0)
			{
				await Desktop.Desktop.CheckInAsync(desktopObjects, comment ?? string.Empty, false, token).ConfigureAwait(false);
			}
		}

		private static bool TryPrepare(
			IReadOnlyCollection<ReferenceObject> objects, 
			ReferenceObject masterServer, 
			out int newValue, 
			out List<ReferenceObject> changingObjects, 
			out List<ReferenceObject> desktopObjects)
		{
			// A null server, or one whose class matches the fixed class guid, gives 0; any other
			// server gives its Id, so for a server with Id 5, objects already at 5 are skipped.
			newValue = masterServer == null || masterServer.Class.Guid == _currentMasterDataServer ? 0 : masterServer.Id;

			changingObjects = new List<ReferenceObject>(objects.Count);
			desktopObjects = new List<ReferenceObject>(objects.Count);

			foreach (var forProcessing in objects)
			{
				if (forProcessing == null || forProcessing.SystemFields.MasterServerId == newValue)
				{
					continue;
				}

				// Only these objects are checked out and in by this method; objects the current
				// user already holds are just edited.
				if (forProcessing.Reference.ParameterGroup.SupportsDesktop && !forProcessing.IsCheckedOutByCurrentUser)
				{
					desktopObjects.Add(forProcessing);
				}

				changingObjects.Add(forProcessing);
			}

			// False when no object needs a change, so the caller returns before the access check.
			return changingObjects.Count > 0;
		}

		private static void ResetMasterServer(List<ReferenceObject> objects)
		{
			foreach (var forProcessing in objects)
			{
				forProcessing._baseObject.ObjectInfo.MasterServerId = 0;
			}
		}

		private static void SetMasterServer(List<ReferenceObject> objects, int newValue)
		{
			foreach (var forProcessing in objects)
			{
				var oldValue = forProcessing._baseObject.ObjectInfo.MasterServerId;
				// The id is zeroed before BeginChanges and set to the new value only after it; the
				// old value is kept for the parameter-changed event.
				forProcessing._baseObject.ObjectInfo.MasterServerId = 0;

				forProcessing.BeginChanges(false);

				forProcessing._baseObject.ObjectInfo.MasterServerId = newValue;
				// Marks the base object as modified so that EndChanges saves it.
				forProcessing._baseObject.IsModified = true;

				forProcessing.RaiseParameterChanged(forProcessing.ParameterValues[forProcessing.Reference.ParameterGroup[SelroLia.DOCs.Model.Structure.SystemParameterType.MasterServer]], oldValue);
			}
		}

		private static readonly Guid _currentMasterDataServer = new Guid("C82F5BBE-6626-4DBF-B07A-C673B8D60A96");
	}
}
