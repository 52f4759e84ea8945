/*
 * Keeps the file-server parameter of imported file records equal to the server of their parent
 * folder. The constructor first registers a starting server in the import context. When the copy
 * parameters target this reference with a nonzero parent, it registers the parent record's server
 * under that parent id. Otherwise it registers the file-server record whose flag parameter is
 * true, under key 0. FillObject then looks up the server of each object's parent, registers folder
 * objects so their children can find it, and overwrites the storage parameter when it differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal class UpdateFileLinksAction : UpdateObjectLinksAction
	{
		private ParameterInfo _fileStorageParameter = null;
		/// <summary>
		/// Deferred LINQ query over the class list, re-evaluated on every Contains call; it yields
		/// ids of classes that have child classes, which are treated as folders.
		/// </summary>
		private IEnumerable<int> _folders = null;

		public UpdateFileLinksAction(ReferenceGateway referenceGateway, ImportGateway importGateway, ImportContext context)
			: base(referenceGateway, importGateway, context)
		{
			// Must run before _folders is built, because that query reads ClassInfo.Classes as its
			// source.
			InitClasses();

			_fileStorageParameter = referenceGateway.Group.Parameters.Find(SystemFileReferenceFields.FileServerId);

			_folders = ClassInfo.Classes.Where(c => c.ChildObjectClasses.Count != 0).Select(c => c.Key.Id);

			// Copy case: the copy targets this reference under a real parent, so the parent's own
			// server is the one to inherit.
			if (context.CopyParameters != null && context.CopyParameters.ReferenceId == ((PrimaryKey)referenceGateway.Group.Key).Id
				&& context.CopyParameters.ParentId != null && context.CopyParameters.ParentId != 0)
			{
				var parameterGroups = Gateway.ParameterGroupsGateway.GetParameterGroupTree(referenceGateway.Group.Key, LoadChildParameterGroupsMode.None, true);
				var dataLoadSettings = new DataLoadSettings(parameterGroups);

				Parameter parentParameter = referenceGateway.GetRecord(new GuidKey(context.CopyParameters.ParentId.Value), dataLoadSettings).Parameters.SingleOrDefault(p => p.ParameterId == ((PrimaryKey)_fileStorageParameter.Key).Id);
				context.RegisterFileServer(context.CopyParameters.ParentId.Value, (int)parentParameter.Value);
			}
			else
			{
				ParameterGroup fileServers = Gateway.ParameterGroupsGateway.GetParameterGroup(SystemParameterGroups.FileServers, true);

				var dataLoadSettings = new DataLoadSettings(Gateway.ParameterGroupsGateway.GetParameterGroupTree(fileServers.Key, LoadChildParameterGroupsMode.None, true));
				var gateway = new ReferenceGateway(Gateway.ParameterGroupsGateway, fileServers);

				var references = gateway.GetReferenceData(dataLoadSettings, -1);

				var defaultParameter = fileServers.Parameters.Find(new Guid("daec5e53-89e1-4cff-b9f4-fd7c9441aabd"));

				// At most one file-server record may have the flag set; two would make
				// SingleOrDefault throw.
				var defaultServer = references.SingleOrDefault(obj => (bool)obj.Parameters.SingleOrDefault(p => p.ParameterId == ((PrimaryKey)defaultParameter.Key).Id).Value);

				context.RegisterFileServer(0, ((PrimaryKey)defaultServer.Key).Id);
			}
		}

		public override void InitDataLoadSettings(DataLoadSettings loadSettings, ParameterGroupCollection groups)
		{
			base.InitDataLoadSettings(loadSettings, groups);

			// Adds the server parameter to the load so that FillObject finds it on every object.
			loadSettings.LoadParameters.Parameters.Add(((PrimaryKey)_fileStorageParameter.Key).Id);
		}

		public override bool FillObject(ReferenceDataObject obj)
		{
			// The base pass fills the links first; the server check below can only add to its
			// update flag.
			var update = base.FillObject(obj);
			try
			{
				var serverId = Context.FindFileServer(obj.ParentId);
				// 0 means no server is registered for the parent, so the object keeps whatever the
				// base pass decided.
				if (serverId == 0)
				{
					return update;
				}
				if (_folders.Contains(obj.ClassId))
				{
					// Registers the folder under its own id so that its children, when filled
					// later, resolve to the same server.
					Context.RegisterFileServer(((PrimaryKey)obj.Key).Id, serverId);	
				}
				var storageParameter = obj.Parameters.SingleOrDefault(p => p.ParameterId == ((PrimaryKey)_fileStorageParameter.Key).Id);
				// Example: the parent resolves to server 5 and the object stores 3, so the value
				// becomes 5 and update is true; if it already stores 5, update is left as it was.
				if ((int)storageParameter.Value != serverId)
				{
					storageParameter.Value = serverId;
					update = true;
				}
			}
			catch (Exception e)
			{
				// Any failure in the block, including a missing or non-integer storage value,
				// surfaces as this single error with the cause attached.
				throw new InvalidOperationException("Parent file storage not found", e);
			}

			return update;
		}
	}
}
