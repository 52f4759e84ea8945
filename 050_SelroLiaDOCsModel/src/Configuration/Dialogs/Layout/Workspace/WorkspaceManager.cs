/*
 * Stores, loads and deletes workspace layout data on the server through the connection, keyed by a
 * caller-supplied Guid. Each method rejects an empty Guid with ArgumentNullException before
 * calling the server.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout.Workspace
{
	using System;

	public static class WorkspaceManager
	{
		public static Guid Save(ServerConnection connection, Guid id, string workspaceInterface, string data)
		{
			if (id == Guid.Empty)
			{
				throw new ArgumentNullException("id");
			}

			if (string.IsNullOrEmpty(workspaceInterface))
			{
				throw new ArgumentNullException("workspaceInterface");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			// Saved with IsView set, the current client's user id, and the given id and interface
			// name.
			var workspaceConfig = new SelroLia.DOCs.Data.Settings
            {
                Id = id,
                IsView = true,
                UserId = connection.ClientView.UserId,
                Interface = workspaceInterface,
                Data = data
            };
			// Returns whatever Guid the server reports for the saved settings.
			return connection.Server.SaveSettings(workspaceConfig, true, null);
		}

		public static string Load(ServerConnection connection, Guid id)
		{
			if (id == Guid.Empty)
			{
				throw new ArgumentNullException("id");
			}

			return connection.Server.GetViewData(id, null);
		}

		public static bool Delete(ServerConnection connection, Guid id)
		{
			if (id == Guid.Empty)
			{
				throw new ArgumentNullException("id");
			}

			return connection.Server.DeleteSettings(id, null);
		}
	}
}
