/*
 * Rebuilds resource-usage records on each synchronization object's source element from the
 * resource values held by the resources manager of its linked element. DoWork first prepares one
 * resources manager per sync object. It then loads a separate recalculation manager over the
 * chosen group resources and deletes the source elements' existing usages in the target planning
 * categories. Finally it walks the selected resource objects for every sync object and writes new
 * usages through CreateResourcesUsed and CreateGroupUsedRus. One CancellationTokenSource, a
 * progress counter and the project's undo manager are shared by every step, and a false result
 * from the waiting service cancels all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.Operations.Synchronization.SyncObject;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.ResourcesUsed;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References.PlanningCategories;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.ProjectResources;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Synchronization
{
	public class SynchronizeSubordinateResourcesLogic : SynchronizeResourcesCommandLogic.IDoWorkLogic
	{
		/// <summary>
		/// Expands a synthetic group-used resource object into the child resource objects that each
		/// receive their own usages.
		/// </summary>
		private readonly ProjectByResourceProvider _projectByResourceProvider = new ProjectByResourceProvider();
		public bool FromSupervisor => false;
		public void DoWork(
			SynchronizeResourcesCommandLogic.DialogResult dialogResult,
			SelroLia.DOCs.References.ProjectManagement.ProjectManager projectManager,
			IEnumerable<SynchronizationObject> objectsForSync,
			IWaitingService waitingService,
			ISynchronizationLogger logger)
		{
			var projectReference = projectManager.Project.Reference;
			var undoManager = projectReference.UndoManager;
			var objectsForSyncArr = objectsForSync.ToArray();
			// A null result means the user cancelled while managers were loading, so nothing has
			// been locked or deleted yet.
			var resourceManagers = PrepareResourcesManagers(objectsForSyncArr, waitingService, undoManager);
			if (resourceManagers == null)
				return;

			try
			{
				// Recalculation stays suspended while many usages are deleted and created; the
				// finally block releases it on every return path.
				ResourcesUsedReference.LockRecalc();

				// Keeps only entries that are their own Parent and puts the deepest paths first,
				// e.g. path counts 2, 0, 1 become 2, 1, 0, so nested resources are handled before
				// the groups that contain them.
				var allSynchronizationResourceObjects = dialogResult.SynchronizationResourceObjects
					.Where(sr => sr == sr.Parent)
					.OrderByDescending(sr => sr.Path.Count)
					.ToList();
				waitingService.NextStep(Messages.ResourcesManagerLoading);

				var allResoures = allSynchronizationResourceObjects.Select(sr => sr.Resource).SkipNulls().ToList();

				var allGroupsResources = allResoures.OfType<ProjectResourcesReferenceObject>().ToList();
				// totalCount sizes the progress bar: plain group resources count once, and each
				// group-used resource with a project adds one for itself plus its included
				// non-expendable resources, e.g. 3 + 1 + 2 = 6.
				var totalCount = allGroupsResources.Count;
				var groupUsedResources = allResoures.OfType<GroupUsedResourcesUsedReferenceObject>().ToList();

				if (groupUsedResources.Any())
				{
					foreach (var groupUsed in groupUsedResources)
					{
						if (groupUsed.Project != null)
						{
							totalCount++;
							var nonExpendableResources =
								groupUsed.Project
									.GetGroupUsedIncludedNonExpendableResources(groupUsed.GroupUsed.GetGuid());
							if (nonExpendableResources.Any())
							{
								totalCount += nonExpendableResources.Count;
								allGroupsResources.AddRange(nonExpendableResources);
							}
						}
					}

					// Removes resources that were added more than once through several group-used
					// entries.
					allGroupsResources = allGroupsResources.Distinct().ToList();
				}

				if (allGroupsResources.Count == 0)
					return;

				// Re-fetches the resources by distinct Id through the first one's reference, and
				// the recalculation manager is built from this fresh list.
				var ids = allGroupsResources[0].Reference
					.Find(allGroupsResources.Select(r => r.SystemFields.Id).Distinct().ToList())
					.OfType<ProjectResourcesReferenceObject>()
					.ToList();

				// This token is cancelled whenever the waiting service reports a user cancel;
				// helpers check it before and during each interval.
				var cts = new CancellationTokenSource();
				var recalcResourceManager = ResourcesManager.GetResourcesManager(ids);
				recalcResourceManager.LockCollisionsUpdate();

				// Loading runs in the background, so the loop polls every 100 ms and gives the
				// user a chance to cancel; a faulted load also ends the wait and work continues.
				recalcResourceManager.MakeLoaded(true, cts.Token);
				while (!recalcResourceManager.IsLoaded && !recalcResourceManager.IsFaulted)
				{
					if (!waitingService.NextStep(Messages.ResourcesManagerLoading))
					{
						cts.Cancel();
						return;
					}

					System.Threading.Thread.Sleep(100);
				}

				UndoSetters.SetUndoManager(undoManager, recalcResourceManager);

				int progress = 0;
				// Allows two progress steps per resource per sync object, e.g. 2 objects × 6 × 2 =
				// 24, so progress 6 shows 25%.
				int maxProgress = objectsForSyncArr.Count() * totalCount * 2;
				if (!waitingService.NextStep(string.Format(Messages.SyncronizationResourcesUsed, progress * 100 / maxProgress)))
					return;

				var sourceReference = projectReference.FindStorageInReference();
				// Categories chosen in the dialog take priority; otherwise all categories stored
				// for the project's storage are loaded.
				var targetCategories =
					dialogResult.PlanningCategories ??
					PlanningCategoriesHelper.LoadPlanningCategories(projectReference.Connection, sourceReference).ToArray();

				// Every old usage in a target category is deleted before any new one is created,
				// so the creation pass never removes records it has just written.
				foreach (var syncObject in objectsForSyncArr)
				{
					foreach (ResourcesUsedReferenceObject resourcesUsedObject in syncObject.SourceElement.ProjectElementResLinks.RecursiveLoad().OfType<ResourcesUsedReferenceObject>())
					{
						UndoSetters.SetUndoManager(undoManager, resourcesUsedObject);
						if (targetCategories.Contains(resourcesUsedObject.StoragePlanningCategory))
							resourcesUsedObject.Delete();
					}
				}

				foreach (var syncObject in objectsForSyncArr)
				{
					if (cts.IsCancellationRequested || !waitingService.NextStep())
					{
						cts.Cancel();
						return;
					}

					// Contexts already handled for this sync object; each later context excludes
					// them, so a resource counted under a deeper group is not counted again under
					// its parent.
					var debitedResContexts = new List<ResourceContext>();
					// List.Find yields the prepared manager whose root project has the linked
					// element's Id, or null when none matches.
					var recalcResourceManagersForConfirm =
						resourceManagers.Find(rm => rm.RootProject != null && rm.RootProject.SystemFields.Id == syncObject.LinkedElement.SystemFields.Id);
					foreach (var syncResObject in allSynchronizationResourceObjects)
					{
						Interlocked.Increment(ref progress);
						if (cts.IsCancellationRequested
							|| !waitingService.NextStep(
								string.Format(Messages.SyncronizationResourcesUsed, (progress * 100) / maxProgress)))
						{
							cts.Cancel();
							return;
						}

						var groupUsedResource = syncResObject.Resource as GroupUsedResourcesUsedReferenceObject;
						if (groupUsedResource == null)
						{
							// The group is the last path element when it is a project resource,
							// otherwise null.
							var groupResource =
								syncResObject.Path.Count == 0 ? null : syncResObject.Path.Last() as ProjectResourcesReferenceObject;
							var rgContext = new ResourceContext(
								syncResObject.Resource as ProjectResourcesReferenceObject,
								false,
								groupResource);
							if (debitedResContexts.Count > 0)
								rgContext.ExcludedResources.AddRange(debitedResContexts);
							var rObject = recalcResourceManagersForConfirm.GetResourceObject(rgContext);
							// The group-used share is left out so that it is not added into this
							// resource's values.
							rObject.IncludeGroupUsedInValueCalculation = false;
							debitedResContexts.Add(rgContext);

							foreach (var category in targetCategories)
								CreateResourcesUsed(
									syncObject.SourceElement,
									rObject,
									groupResource,
									recalcResourceManager,
									category,
									cts,
									waitingService,
									dialogResult.Step,
									Guid.Empty);

							// This second progress step only flags cancellation; the check at the
							// top of the next iteration then returns.
							Interlocked.Increment(ref progress);
							if (cts.IsCancellationRequested
								|| !waitingService.NextStep(
									string.Format(Messages.SyncronizationResourcesUsed, (progress * 100) / maxProgress)))
							{
								cts.Cancel();
							}
						}
						else
						{
							if (groupUsedResource.Project != null)
							{
								// A fresh Guid links the group-used usage with all usages created
								// for its child resources.
								var newGroupUsedGuid = Guid.NewGuid();
								var groupUsedGuid = groupUsedResource.GroupUsed.GetGuid();
								var gousRus = groupUsedResource.Project.GetGroupUsedResourceUsages(groupUsedGuid);
								// Builds a resource object over the group-used usages so its
								// values can be read per interval like any other resource.
								var groupUsedResourceObject = new ResourceObject(recalcResourceManagersForConfirm, gousRus)
								{
									Name = groupUsedResource.ToString(),
									Icon = groupUsedResource.Class.Icon,
									IconKey = groupUsedResource.Class.Guid.ToString(),
									HasChildren = true
								};
								// The same index is written on the group-used usage and on every
								// child usage.
								var syncIndex = groupUsedResource.Index.GetInt32();
								foreach (var category in targetCategories)
								{
									CreateGroupUsedRus(
										syncObject.SourceElement,
										groupUsedResourceObject,
										recalcResourceManager,
										category,
										cts,
										waitingService,
										dialogResult.Step,
										newGroupUsedGuid,
										syncIndex);
								}

								Interlocked.Increment(ref progress);
								if (cts.IsCancellationRequested
									|| !waitingService.NextStep(
										string.Format(Messages.SyncronizationResourcesUsed, (progress * 100) / maxProgress)))
								{
									cts.Cancel();
									return;
								}

								// Each child is registered in the linked element's manager, and
								// then gets usages that carry the shared Guid and index.
								var projectResources = _projectByResourceProvider.GetChildrenInternal(groupUsedResourceObject, CancellationToken.None);
								foreach (var projectResRu in projectResources)
								{
									Interlocked.Increment(ref progress);
									if (cts.IsCancellationRequested
										|| !waitingService.NextStep(string.Format(
											Messages.SyncronizationResourcesUsed,
											(progress * 100) / maxProgress)))
									{
										cts.Cancel();
										return;
									}

									projectResRu.IncludeGroupUsedInValueCalculation = false;

									var groupRu = projectResRu.Group as ProjectResourcesReferenceObject;
									var resContext = new ResourceContext(projectResRu.Resource, true, groupRu);
									recalcResourceManagersForConfirm.GetResourceObject(resContext);
									foreach (var category in targetCategories)
									{
										CreateResourcesUsed(
											syncObject.SourceElement,
											projectResRu,
											groupRu,
											recalcResourceManager,
											category,
											cts,
											waitingService,
											dialogResult.Step,
											newGroupUsedGuid,
											syncIndex);
									}

									Interlocked.Increment(ref progress);
									if (cts.IsCancellationRequested
										|| !waitingService.NextStep(string.Format(
											Messages.SyncronizationResourcesUsed,
											(progress * 100) / maxProgress)))
									{
										cts.Cancel();
										return;
									}
								}
							}
						}

					}

					// Records one successful operation per sync object after all its resources
					// have been processed.
					logger.LogSynchronizationOperation(
						Texts.ResourcesSyncronization,
						syncObject.LinkedElement,
						syncObject.SourceElement,
						true);

					if (cts.IsCancellationRequested || !waitingService.NextStep())
					{
						cts.Cancel();
					}
				}

				// Reached only when the loops finish; collisions are then updated and the
				// project's own manager reloads to show the new usages.
				recalcResourceManager.UnlockCollisionsUpdate(true);
				projectManager.Project.ResourcesManager.Reload(true);
			}
			finally
			{
				ResourcesUsedReference.UnLockRecalc();

				// Source elements shared by several sync objects refresh their workload summary
				// once, even after a cancel or early return.
				foreach (var syncObject in objectsForSyncArr.Select(sr => sr.SourceElement).Distinct())
				{
					syncObject.UpdateResourcesSummaryWorkLoad();
				}
			}
		}

		/// <summary>
		/// Writes one group-used usage per working interval whose value in the category is
		/// positive. Dates are clipped to the task: the start is the later of the two starts and
		/// the end is the earlier of the two ends. For example, interval 1–10 with task 5–20 gives
		/// 5–10. If clipping leaves no overlap, as with task 12–20, start 12 &gt; end 10, so the
		/// interval's own dates are kept. Each record is marked with the given Guid and index and
		/// added to the recalculation manager.
		/// </summary>
		private void CreateGroupUsedRus(
			ProjectElement task,
			ResourceObject resourceObject,
			ResourcesManager resourceManager,
			PlanningCategory category,
			CancellationTokenSource cts,
			IWaitingService waitingService,
			ChartStepEnum step,
			Guid newGroupUsedGuid,
			int index)
		{
			if (cts.IsCancellationRequested)
				return;
			var rcReference = resourceManager.RuReference;
			var intervals = resourceObject.GetWorkingIntervals(step);
			foreach (var interval in intervals)
			{
				if (cts.IsCancellationRequested || !waitingService.NextStep())
				{
					cts.Cancel();
					return;
				}

				var sumCategory = resourceObject.GetValue(interval, category);
				if (sumCategory > 0)
				{
					var startDate = interval.StartTime > task.StartDate.Value ? interval.StartTime : task.StartDate.Value;
					var endDate = interval.EndTime < task.EndDate.Value ? interval.EndTime : task.EndDate.Value;
					if (startDate > endDate)
					{
						startDate = interval.StartTime;
						endDate = interval.EndTime;
					}

					var groupUsedResUsed = GroupUsedResourcesUsedReferenceObject
						.CreateNewResourcesUsedObject(rcReference, task, resourceObject.Name, startDate, endDate, sumCategory, category);

					groupUsedResUsed.SetResourcesManager(resourceManager);
					groupUsedResUsed.SetGroupUsedGuid(newGroupUsedGuid);
					groupUsedResUsed.Index.Value = index;
					groupUsedResUsed.EndChanges();
					resourceManager.AddRU(groupUsedResUsed, false);
					if (cts.IsCancellationRequested || !waitingService.NextStep())
					{
						cts.Cancel();
					}
				}
			}
		}

		/// <summary>
		/// Creates one usage per working interval, using the expendable or non-expendable usage
		/// class according to the resource's class. A record is written when the interval value is
		/// positive. In group-used mode (non-empty Guid) it is also written with a zero value when
		/// the resource already has usages in the category. Dates are clipped to the task as in
		/// CreateGroupUsedRus. Returns without work when the resource or the usage reference is
		/// missing.
		/// </summary>
		private void CreateResourcesUsed(ProjectElement task, ResourceObject resourceObject, ReferenceObject group,
			ResourcesManager resourceManager, PlanningCategory category,
			CancellationTokenSource cts, IWaitingService waitingService, ChartStepEnum step, Guid newGroupUsedGuid, int index = 1)
		{
			if (cts.IsCancellationRequested)
				return;
			var resource = resourceObject.Resource;
			var rcReference = resourceManager.RuReference;

			if (resource == null || rcReference == null)
				return;

			var intervals = resourceObject.GetWorkingIntervals(step);
			var ruClass = resource.Class.IsExpendableResourcesReference
				? rcReference.Classes.Find(ResourcesUsedTypes.Keys.ExpendableResourcesUsedReference)
				: rcReference.Classes.Find(ResourcesUsedTypes.Keys.NonExpendableResourcesUsedReference);

			foreach (var interval in intervals)
			{
				if (cts.IsCancellationRequested || !waitingService.NextStep())
				{
					cts.Cancel();
					return;
				}

				// Reads the value with the token, so a cancel can stop a long calculation.
				var category2 = resourceObject.GetValue(interval, category, cts.Token);
				var startDate = interval.StartTime > task.StartDate.Value ? interval.StartTime : task.StartDate.Value;
				var endDate = interval.EndTime < task.EndDate.Value ? interval.EndTime : task.EndDate.Value;
				if (startDate > endDate)
				{
					startDate = interval.StartTime;
					endDate = interval.EndTime;
				}

				var scheduledResourcesUsed =
					resourceObject.ResourcesUsed.Where(x => x.StoragePlanningCategory == category).ToList();

				if (category2 > 0 || newGroupUsedGuid != Guid.Empty && scheduledResourcesUsed.Any())
				{
					// The first existing usage in this category supplies the index; otherwise the
					// parameter (default 1) is used. The value carries over to later intervals.
					index = scheduledResourcesUsed.FirstOrDefault()?.Index.GetInt32() ?? index;
					var resourceUsedObject = rcReference.CreateReferenceObject(ruClass) as ResourcesUsedReferenceObject;
					resourceUsedObject.SetResourcesManager(resourceManager);
					resourceUsedObject.Number.Value = category2;
					// Fixes the number so the value copied from the interval is kept as set.
					resourceUsedObject.FixNumber.Value = true;
					resourceUsedObject.StoragePlanningCategory = category;
					resourceUsedObject.StartDate.Value = startDate;
					resourceUsedObject.EndDate.Value = endDate;
					resourceUsedObject.Resource = resource;
					resourceUsedObject.ProjectElementResLinks = task;
					// The group link is set only when the usage class defines that relation.
					if (group != null &&
						resourceUsedObject.Class.OneToOneLinks.Contains(ResourcesUsedReferenceObject.RelationKeys
							.ResourceGroupLink))
					{
						resourceUsedObject.ResourceGroupLink = group;
					}

					var nonExObj = resourceUsedObject as NonExpendableResourcesUsedReferenceObject;
					if (nonExObj != null)
					{
						if (newGroupUsedGuid != Guid.Empty)
							nonExObj.SetGroupUsedGuid(newGroupUsedGuid);
						nonExObj.Index.Value = index;
						// Only non-expendable usages get the group-used Guid and index before
						// their recalculation.
						nonExObj.Recalc(true, true);
					}

					resourceUsedObject.EndChanges();
					resourceManager.AddRU(resourceUsedObject, false);
					if (cts.IsCancellationRequested || !waitingService.NextStep())
					{
						cts.Cancel();
					}
				}
			}
		}

		/// <summary>
		/// Gets and reloads a resources manager for each linked element, in input order, attaching
		/// the undo manager to each. Non-supervisor objects are limited to their root project
		/// first. Collisions updating is locked around each reload and always unlocked without
		/// recalculation. Returns null as soon as the user cancels, dropping the managers already
		/// prepared.
		/// </summary>
		private List<ResourcesManager> PrepareResourcesManagers(
			SynchronizationObject[] syncObjects,
			IWaitingService waitingService,
			UndoManager undoManager)
		{
			var resourceManagers = new List<ResourcesManager>();

			var progress = 0;
			foreach (var syncObject in syncObjects)
			{
				progress++;
				var preparingManagersMessage = syncObject.LinkedElement.Class.IsProject
					? Messages.ProjectResourcesLoading
					: Messages.TaskResourcesLoading;
				// Shows the element and the percent done, e.g. the 2nd of 4 objects shows 50.
				if (!waitingService.NextStep(
					string.Format(preparingManagersMessage, syncObject.LinkedElement, (progress * 100) / syncObjects.Length)))
					return null;

				var resourceManager = ResourcesManager.GetResourcesManager(syncObject.LinkedElement);
				resourceManager.LockCollisionsUpdate();
				try
				{
					if (!syncObject.IsSupervisor)
					{
						resourceManager.SetOnlyRootProjectFilter();
					}

					resourceManager.Reload(false);
					resourceManagers.Add(resourceManager);
					UndoSetters.SetUndoManager(undoManager, resourceManager);
				}
				finally
				{
					resourceManager.UnlockCollisionsUpdate(false);
				}
			}

			return resourceManagers;
		}
	}
}
