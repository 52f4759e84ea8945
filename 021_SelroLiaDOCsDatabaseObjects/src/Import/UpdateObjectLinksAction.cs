/*
 * Base step that rebuilds a reference object's links during import. Subclasses call InitClasses to
 * load the class info. InitDataLoadSettings makes the loader fetch every one-to-many link table
 * and no states. FillObject copies the links recorded in the context through the overridable
 * FillObjectLinks, fills legacy links in convert mode, and remaps imported ids using
 * GetSlaveGroupId as the resolver. It then recurses into linked objects and returns true when the
 * object or any nested object needs saving.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	internal class UpdateObjectLinksAction
	{
		protected ReferenceGateway ReferenceGateway { get; private set; }
		protected ImportGateway Gateway { get; private set; }
		protected ImportContext Context { get; private set; }
		protected ReferenceClassesInfo ClassInfo { get; private set; }

		public UpdateObjectLinksAction(ReferenceGateway referenceGateway, ImportGateway importGateway, ImportContext context)
		{
			Gateway = importGateway;
			ReferenceGateway = referenceGateway;
			Context = context;
		}

		protected void InitClasses()
		{
			ClassInfo = Gateway.ClassesGateway.GetReferenceClasses(ReferenceGateway.Group.Key.Id, true, false);
		}

		public virtual void InitDataLoadSettings(DataLoadSettings loadSettings, ParameterGroupCollection groups)
		{
			loadSettings.Links = new List<LoadParameters>();
			foreach (ParameterGroup group in groups.GetOneToManyTables())
			{
				loadSettings.Links.Add(new LoadParameters() { GroupId = group.Key.Id });
			}

			loadSettings.States = null;
		}

		public virtual bool FillObject(ReferenceDataObject obj)
		{
			var links = obj.GetLinks();
			// Links must not be loaded on the object yet, because they are set only from the
			// import context here.
			if (!links.IsNullOrEmpty())
			{
				throw new InvalidOperationException("GetLinks");
			}

			ObjectLinks objectLinks = Context.GetObjectLinks(obj.Key.Id, obj.GroupId);

			bool update = FillObjectLinks(obj, objectLinks);

			if (Context.IsConvertMode && Context.LegacyLinks != null)
			{
				Context.LegacyLinks.FillLegacyLinks(Gateway.Database, obj, Context);
			}

			// Must follow the link fill so that the ids just copied from the context are remapped
			// to their target values.
			obj.ReplaceImportedSecondStage(Context, GetSlaveGroupId);

			// Even when FillObjectLinks set nothing, links left after the legacy fill and the
			// remapping still require a save.
			if (!update)
			{
				links = obj.GetLinks();
				if (links?.Count > 0)
				{
					update = true;
				}
			}

			if (!update)
			{
				var anyReferenceLinks = obj.GetAnyReferenceLinks();
				if (anyReferenceLinks?.Count > 0)
				{
					update = true;
				}
			}

			var linkedObjects = obj.GetLinkedObjects();
			if (linkedObjects != null)
			{
				foreach (var linkedGroup in linkedObjects)
				{
					foreach (var linkedObj in linkedGroup.Objects)
					{
						// Recursion goes through the virtual FillObject, so subclass overrides
						// also apply to nested linked objects.
						if (FillObject(linkedObj))
						{
							update = true;
						}
					}
				}
			}

			return update;
		}

		protected virtual bool FillObjectLinks(ReferenceDataObject obj, ObjectLinks objectLinks)
		{
			// A null objectLinks, or one with neither collection, leaves the object untouched and
			// returns false.
			var update = false;
			if (objectLinks != null && objectLinks.Links != null)
			{
				obj.SetLinks(objectLinks.Links);
				update = true;
			}

			if (objectLinks != null && objectLinks.AnyReferenceLinks != null)
			{
				obj.SetAnyReferenceLinks(objectLinks.AnyReferenceLinks);
				update = true;
			}

			return update;
		}

		/// <summary>
		/// Resolves the group on the other end of a link for the remapping step, returning 0 when
		/// the link or group is unknown. Example: for groupId 10 and a link group with master 10
		/// and slave 20, the other end is 20. A negative linkId or convert mode returns -20.
		/// Otherwise it returns the source id matched by the group's Guid, or 20 itself when none
		/// is found.
		/// </summary>
		private int GetSlaveGroupId(IImportContext context, int linkId, int groupId)
		{
			int slaveGroup = context.FindNewObject(linkId, ImportedObjectType.ParameterGroup);
			if (slaveGroup == 0)
			{
				return 0;
			}

			ParameterGroup group = Gateway.ParameterGroupsGateway.GetParameterGroup(slaveGroup, true);
			if (group == null)
			{
				return 0;
			}

			int otherGroupId = group.MasterGroupId == groupId ? group.SlaveGroupId : group.MasterGroupId;

			if (linkId < 0 || context.IsConvertMode)
			{
				return -otherGroupId;
			}

			group = Gateway.ParameterGroupsGateway.GetParameterGroup(otherGroupId, true);
			if (group == null)
			{
				return 0;
			}
			
			int result = context.FindOldObject(group.Key.Guid);
			if (result == 0)
			{
				result = group.Key.Id;
			}

			return result;
		}
	}
}
