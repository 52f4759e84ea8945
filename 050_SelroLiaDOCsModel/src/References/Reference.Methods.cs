/*
 * Copies reference objects into this reference level by level, and checks whether new objects and
 * hierarchy links may be created or deleted. CopyReferenceObjects and Copy validate their input
 * and build a dictionary that maps a destination parent to the sources to place under it, then
 * hand it to CopyObjects. CopyObjects handles one hierarchy level at a time: it raises the copy
 * event for each source, then either reuses an existing object, skips the source or creates a new
 * one. It then collects the children of every source it copied into a new dictionary and calls
 * itself again for that deeper level. The validation methods share one order of checks: license,
 * class compatibility, the virtual core hook, then the structure edit rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
	partial class Reference
	{
		#region Copy

		/// <summary>
		/// Копирует объекты, на основе классификатора информации о копируемых объектах.
		/// </summary>
		private List<ReferenceObject> CopyObjects(
			Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>> objectsToCopyInfo,
			HashSet<int> newObjectIds, CopyReferenceObjectsContext context,
			bool validate, bool needCopyChildren, int childrenLevel, bool isChildren = false)
		{
			// Holds existing objects that are reused in linked mode; they head the returned list
			// and are not counted as created.
			List<ReferenceObject> objectsToRefresh = new List<ReferenceObject>();
			var createdObjectsInfo = new List<(ReferenceObject Source, ReferenceObject Destination)>();

			// True for a complex hierarchy, where children are copied through hierarchy links and
			// a child may be reused instead of duplicated.
			bool isNeedToCopyChildren = ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex;
			bool isChildrenFromComplexHierarchy = isChildren && isNeedToCopyChildren;
			bool isFirstLevelObjects = !isChildren;

			if (isFirstLevelObjects)
			{
				Reference sourceReference = null;

				// Deferred query: sourceReference is set only once the sequence is enumerated,
				// which LoadAdditionalParameters does below, so that call must run before
				// GetLoadObjectSettings uses sourceReference. The first level always comes as a
				// single dictionary entry, which is why only the first value is read.
				var sourceObjects = objectsToCopyInfo.Values.First().Select(x =>
				{
					var obj = x.Object;

					if (sourceReference == null)
						sourceReference = obj.Reference;

					return obj;
				});

				LoadAdditionalParameters(LoadSettings, sourceObjects);

				#region copy children recursively

				if (needCopyChildren &&
					context.ReloadSourceChildren)
				{
					// The children of each source are loaded ahead of time so that the later
					// Children.CountLoaded check sees them.
					var recursiveDirection = isNeedToCopyChildren
						   ? RelationLoadSettings.RecursiveLoadDirection.ToChildren
						   : RelationLoadSettings.RecursiveLoadDirection.ToParents;

					var loadSettings = sourceReference.GetLoadObjectSettings();

					var recursiveLoadedChildren = new List<ReferenceObject>();

					Func<List<ReferenceObject>, List<ReferenceObject>, List<ReferenceObject>> unionFunc;

					if (isNeedToCopyChildren)
					{
						// In a complex hierarchy one object may be loaded under several parents,
						// so Union drops repeats; otherwise the lists are concatenated and
						// duplicates are kept.
						unionFunc = (x, y) => x.Union(y).ToList();
					}
					else
					{
						unionFunc = (x, y) =>
						{
							var xx = x; var yy = y;

							var result = new List<ReferenceObject>(xx.Count + yy.Count);
							result.AddRange(xx);
							result.AddRange(yy);

							return result;
						};
					}

					// Loads in segments of 1000 source objects; for 2500 sources that is three
					// RecursiveLoad calls whose results are merged in turn.
					foreach (var sourceObjectsSegment in sourceObjects.SplitBySegments(1000))
					{
						recursiveLoadedChildren = unionFunc(recursiveLoadedChildren,
							RecursiveLoad(sourceObjectsSegment, recursiveDirection, loadSettings));
					}

					LoadAdditionalParameters(LoadSettings, recursiveLoadedChildren);
				}

				#endregion
			}

			foreach (var objectToCopyInfoItem in objectsToCopyInfo)
			{
				var parent = objectToCopyInfoItem.Key;
				var destObject = parent.ParentObject;
				var isRoot = parent.IsRoot;
				var infoAboutSourceObjects = objectToCopyInfoItem.Value;

				// A copy placed under a prototype parent must itself be a prototype; the root key
				// never counts as prototype.
				bool isNeedToCopyPrototype = !isRoot && destObject.IsPrototype;
				// No parent link is made when the target is the root key or the destination object
				// is the reference root.
				bool needToCreateLinkToParent = !isRoot && !destObject.IsRoot;

				for (int i = 0; i < infoAboutSourceObjects.Count; i++)
				{
					// Skips sources whose ids belong to copies already created by this operation,
					// so copying an object into its own subtree does not copy the new copy again.
					if (newObjectIds.Contains(infoAboutSourceObjects[i].Object.Id))
						continue;

					var sourceObject = infoAboutSourceObjects[i].Object;
					var hierarchyLink = infoAboutSourceObjects[i].HierarchyLink;

					var escapedName = EscapeReferenceObjectName(sourceObject);
					context.RaiseProcess(Strings.Texts.CopyingText + " " + escapedName);

					// On child levels of a complex hierarchy, a child whose prototype flag matches
					// the target is offered as UseExisting; the event handler may still change the
					// action.
					var needUseExistingObject = isChildrenFromComplexHierarchy && (sourceObject.IsPrototype == isNeedToCopyPrototype);

					var copyActionType = needUseExistingObject ? CopyObjectEventArgs.CopyAction.UseExisting : CopyObjectEventArgs.CopyAction.Copy;
					var copyActionArgs = context.RaiseCopyObject(sourceObject, hierarchyLink, this, copyActionType);

					#region обработка действий, связанных с событием "CopyObject"

					// Parameter values from the event are applied last everywhere below, so they
					// override values copied from the source or its link.
					var destParameterValues = copyActionArgs.ParameterValues;

					switch (copyActionArgs.Action)
					{
						case CopyObjectEventArgs.CopyAction.UseExisting:
							{
								//если существующий объект "прототип", а копируемый нет (или наоборот), то копируемые дочерние объекты не синхронизируются
								if (copyActionArgs.ExistingObject.IsPrototype != isNeedToCopyPrototype)
									goto case CopyObjectEventArgs.CopyAction.Skip;

								if (context.Linked)
								{
									objectsToRefresh.Add(copyActionArgs.ExistingObject);
									continue;
								}
								else
								{
									if (hierarchyLink == null)
										goto case CopyObjectEventArgs.CopyAction.Skip;

									// Builds a new hierarchy link from a copy of the source link,
									// pointing at the destination parent and keeping the source
									// link as its prototype.
									var addingLink = hierarchyLink.CreateCopyInternal(null, false, null, null);
									addingLink.ParentObject = destObject;
									addingLink.Prototype = hierarchyLink;

									if (needToCreateLinkToParent)
									{
										context.RaiseProcess(Strings.Texts.CreatingLinkToParentText, escapedName);

										// When the destination already has a link to this child,
										// that link is updated instead: the source link values
										// first, then the event values. The new link is discarded.
										var existingHierarchyLink = destObject.GetChildLink(sourceObject);

										if (existingHierarchyLink != null)
										{
											existingHierarchyLink.ModifyLink(x =>
											{
												x.ParameterValues.SetValues(hierarchyLink.ParameterValues);
												x.ParameterValues.SetValues(destParameterValues);
											}, true);
											addingLink.CancelChanges();
											goto case CopyObjectEventArgs.CopyAction.Skip;
										}
									}

									addingLink.ParameterValues.SetValues(destParameterValues);
									addingLink.EndChanges();
								}

								goto case CopyObjectEventArgs.CopyAction.Skip;
							}

						case CopyObjectEventArgs.CopyAction.Skip:
							{
								// Reports the source with a null destination, so the context sees
								// it as handled without a created object.
								context.OnCopied(new List<(ReferenceObject SourceObject, ReferenceObject DestinationObject)>(1)
								{
									(sourceObject, null)
								});
								continue; // продолжаем копирование
							}
					}

					#endregion

					var classObject = copyActionArgs.ClassObject;
					// Throws when the reference cannot create an instance for the class chosen by
					// the event.
					var destObject2 = this.CreateInstanceOfReferenceObject(classObject) ?? throw new InvalidOperationException(String.Format(Strings.Messages.ClassObjectIsNotSupportedError, classObject));

					if (validate)
					{
						// Runs before the root is substituted, so for the root key the validation
						// gets a null parent.
						ValidateNewReferenceObject(sourceObject, destObject, classObject, true, null);
					}

					if (isRoot)
					{
						// destObject is shared by the loop over this key, so every later source
						// under the same key also goes to Root.
						destObject = this.Root;
					}

					destObject2.Class = classObject;

					// Order matters: values are copied first, links only in linked mode, then
					// AfterInitialize attaches the object to its parent, and finally the event
					// values override.
					sourceObject.CopyToNew(destObject2, context, destObject, false);

					if (context.Linked)
					{
						sourceObject.CopyLinks(destObject2, context, true);
					}

					destObject2.AfterInitialize(destObject, sourceObject, false, false, context);
					destObject2.ParameterValues.SetValues(destParameterValues);

					createdObjectsInfo.Add((sourceObject, destObject2));
				}
			}

			var leftListCount = createdObjectsInfo.Count;
			Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>> objectsToCopyInfo2 = null;

			// Builds the next level: one key per created object, listing the source's loaded
			// children. Sources with no loaded children add nothing.
			if (needCopyChildren && leftListCount > 0)
			{
				objectsToCopyInfo2 = new Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>>(leftListCount);
				for (int i = 0; i < leftListCount; i++)
				{
					var sourceObject = createdObjectsInfo[i].Source;
					var destObject = createdObjectsInfo[i].Destination;
					var children = sourceObject.Children;

					if (children.CountLoaded == 0)
						continue;

					if (isNeedToCopyChildren)
					{
						// In a complex hierarchy children are carried by their hierarchy links, so
						// the link parameters can be copied; otherwise only children outside the
						// recycle bin are taken.
						AddInfoAboutObjectsToCopy(objectsToCopyInfo2, destObject, null, children.GetHierarchyLinks());
					}
					else
					{
						AddInfoAboutObjectsToCopy(objectsToCopyInfo2, destObject,
							children.Where(x => !x.IsInRecycleBin).ToList(), null);
					}
				}
			}

			var resultObjectsList = new List<ReferenceObject>(objectsToRefresh);
			if (createdObjectsInfo.Count > 0)
			{
				context.OnCopied(createdObjectsInfo);

				// Only the first level adds its new ids; deeper levels pass the set on unchanged.
				if (isFirstLevelObjects)
				{
					var newObjectsIds = newObjectIds;
					var newNewObjectsIds = new HashSet<int>();

					// For example, ids {5} plus new destinations 7 and 8 give a new set {5, 7, 8},
					// which the child levels use to skip copies.
					foreach (var id in newObjectsIds.Union(createdObjectsInfo.Select(x => x.Destination.Id)))
						newNewObjectsIds.Add(id);

					newObjectIds = newNewObjectsIds;
				}
			}

			// The result lists reused objects first, then the objects created at this level,
			// then all deeper levels.
			foreach (var info in createdObjectsInfo)
			{
				resultObjectsList.Add(info.Destination);
			}

			// The next level runs only when at least one child entry was collected; validation is
			// turned on for it.
			if (!objectsToCopyInfo2.IsNullOrEmpty())
			{
				// The first child level reports level 1, since childrenLevel starts at 0.
				context.RaiseProcess(String.Format(Strings.Texts.CopyingChildrenByLevelText, ++childrenLevel));
				List<ReferenceObject> children = CopyObjects(objectsToCopyInfo2, newObjectIds, context,
					true, needCopyChildren, childrenLevel, true);
				resultObjectsList.AddRange(children);
			}

			return resultObjectsList;

			void LoadAdditionalParameters(LoadSettings loadSettings, IEnumerable<ReferenceObject> objects)
			{
				// Works on a copy of the settings with all parameters added, so the caller's
				// settings are left unchanged; objects are loaded in segments of 10000 without
				// recursion.
				var allParametersSettings = new LoadSettings(loadSettings);
				allParametersSettings.AddAllParameters();

				foreach (var objectsSegment in objects.SplitBySegments(10000))
				{
					RelationTree.Load(objectsSegment, allParametersSettings, false, false,
						RelationLoadSettings.RecursiveLoadDirection.NotLoad, null);
				}
			}

			string EscapeReferenceObjectName(ReferenceObject referenceObject)
			{
				// Doubles the braces because the name is passed into format strings; a name such
				// as A{1} becomes A{{1}}.
				return String.Format("{0}", referenceObject).Replace("{", "{{").Replace("}", "}}");
			}
		}

		/// <summary>
		/// Создает копию набора объектов в указанном справочнике.
		/// </summary>
		/// <param name="sourceObjects">Копируемые объекты.</param>
		/// <param name="context">Контекст копирования объектов.</param>
		/// <returns>Набор скопированных объектов; <c>null</c>, если операция отменена.</returns>
		/// <exception cref="System.ArgumentException">Справочник копируемых объектов не является справочником.</exception>
		/// <exception cref="System.InvalidOperationException"><paramref name="sourceObjects"/> содержит объекты из разных справочников.</exception>
		public ReferenceObjectCopySet CopyReferenceObjects(IEnumerable<ReferenceObject> sourceObjects,
			CopyReferenceObjectsContext context)
		{
			// Records the source Guids in the context parameters before any check runs.
			context.Parameters[nameof(CopyReferenceObjectsContext.SourceObjects)] =
				sourceObjects.Select(o => o.Guid).ToArray();

			context.RaiseProcess(Strings.Texts.CopyingPrepareText);

			// Проверим для всех типов Объекта, из которых создаётся копируемый набор, есть ли лицензия.
			sourceObjects.Select(ro => ro.Class).Distinct().All(type => CheckLicense(type, true));

			// An empty sourceObjects makes First throw before any copying.
			var sourceReference = sourceObjects.First().Reference;

			if (sourceReference.ParameterGroup.IsReference == false)
				throw new ArgumentException(String.Format(Strings.Messages.ParameterGroupIsNotReference,
					sourceReference.ParameterGroup));

			if (sourceReference.ParameterGroup.Guid != this.ParameterGroup.Guid)
				throw new InvalidOperationException(Strings.Messages.InvalidCopyObjectReferenceError);

			ReferenceObject destinationParentObject = context.ParentObject;

			// 1) Подготовка

			if (destinationParentObject != null)
			{
				// A parent whose prototype flag differs from this reference's PrototypeMode is
				// dropped, so the copies go to the root; otherwise the parent is brought into this
				// reference.
				if (destinationParentObject._baseObject.ObjectInfo.Prototype != this.PrototypeMode)
					destinationParentObject = null;
				else
					destinationParentObject = destinationParentObject.CopyTo(this, false);
			}

			// ----- Отключаем проверку существования объекта при его вставке, так как мы это только что проверили
			bool? checkExistence = null;

			BaseObject destBaseObject = destinationParentObject?._baseObject;

			// The existence check runs once here and its result is passed to the validation of
			// every object; it stays null for a new parent or when the check is not allowed.
			if (destBaseObject != null &&
				!destinationParentObject.IsNew &&
				destinationParentObject.CanCheckExistence)
			{
				// Не делаем это если родительский объект новый, так как тогда скорее всего результат будет false
				// Также, не делаем проверку, если она в данный момент не должна иметь места (по состоянию справочника)
				checkExistence = destBaseObject.CheckExistence(this.CheckHierarchyWhenChanging);
			}

			// -----

			bool error = false;

			List<ReferenceObject> destinationObjects = new List<ReferenceObject>();

			// Null and repeated sources are dropped. All sources are validated before copying
			// starts, so one invalid object stops the whole operation before anything is created.
			foreach (var o in sourceObjects.Distinct().Where(o => o != null))
			{
				if (o.Reference != sourceReference)
					throw new InvalidOperationException(Strings.Messages.InvalidCopyObjectsReferenceError);

				// ----- Не даем выполнить потенциальное копирование потомков, если основной объект не может быть скопирован из-за ошибки
				ValidateNewReferenceObject(o, destinationParentObject,
					CopyReferenceObjectsContext.GetClassObject(o.Class, this),
						true, checkExistence);
				// -----

				destinationObjects.Add(o);
			}

			// The set is stored in the context and is what the method returns; its flag is true
			// when prototypes are being copied into a non-prototype reference.
			var set = new ReferenceObjectCopySet(context, sourceReference.PrototypeMode && !this.PrototypeMode);
			context.CopySet = set;

			try
			{
				// Linked copies never copy children, even when CopyChildren is set.
				var needCopyChildren = !context.Linked && context.CopyChildren && this.ParameterGroup.HasHierarchy;
				var countOfObjectsToCopy = destinationObjects.Count;

				var objectsToCopyInfo = new Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>>(countOfObjectsToCopy);
				AddInfoAboutObjectsToCopy(objectsToCopyInfo, destinationParentObject, destinationObjects, null);

				// Passes validate as false because every object was validated above; the returned
				// list is not used, and the result is the set.
				CopyObjects(objectsToCopyInfo,
					new HashSet<int>(countOfObjectsToCopy), context,
					false, needCopyChildren, 0);

				context.OnSourceCopied();

				// ---

				context.RaiseProcess(Strings.Texts.CompletingObjectsCopying);

				// Creating events are raised only after all levels have been copied, over a
				// snapshot of the set.
				foreach (var o in set.ToArray())
				{
					o.RaiseReferenceObjectCreating(false);
				}

				return set;
			}
			catch (CopyReferenceObjectsContext.CancelCopyException) // Не выкидываем, если операция была отменена
			{
				// Cancellation returns null instead of throwing; the finally block still cancels
				// the set's changes.
				error = true;
				return null;
			}
			catch
			{
				error = true;
				throw;
			}
			finally
			{
				try
				{
					if (error)
						set.CancelChanges();
				}
				catch (Exception)
				{
					// Игнорируем, так как тогда будет выкинуто исключение, которое перекроет проверяемое исключение
				}
			}
		}

		/// <summary>
		/// Copies one object, or the child of one hierarchy link, under parentObject. Returns null
		/// when neither is given; giving both makes AddInfoAboutObjectsToCopy throw.
		/// </summary>
		internal ReferenceObject Copy(
			ReferenceObject sourceObject, CopyReferenceObjectsContext context,
			ReferenceObject parentObject, bool validate,
			bool child = false, ComplexHierarchyLink hierarchyLink = null)
		{
			var isObjectProvided = sourceObject != null;
			var isHierarchyLinkProvided = hierarchyLink != null;

			if (!isObjectProvided && !isHierarchyLinkProvided)
				return null;

			var objectsToCopyInfo = new Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>>(1);

			AddInfoAboutObjectsToCopy(objectsToCopyInfo, parentObject,
				isObjectProvided ? new List<ReferenceObject>() { sourceObject } : null, 
				isHierarchyLinkProvided ? new List<ComplexHierarchyLink>() { hierarchyLink } : null);

			var needCopyChildren = !context.Linked && context.CopyChildren && this.ParameterGroup.HasHierarchy;
			// The child flag is passed as isChildren, so a call made for a child level is
			// treated as one.
			var result = CopyObjects(objectsToCopyInfo,
				new HashSet<int>(1), context, validate, needCopyChildren, 0, child);

			if (result == null)
				return null;

			// Since reused objects come first in the result, a reused existing object is returned
			// in place of a new copy.
			return result.FirstOrDefault();
		}

		/// <summary>
		/// Добавляет информацию об объектах (<paramref name="sourceObjects"/> либо <see cref="ComplexHierarchyLink"/>), необходимых для их копирования в <paramref name="destObject"/>, в <paramref name="objectsToCopyInfo"/>.
		/// </summary>
		private static void AddInfoAboutObjectsToCopy(Dictionary<(ReferenceObject ParentObject, bool IsRoot), List<(ReferenceObject Object, ComplexHierarchyLink HierarchyLink)>> objectsToCopyInfo,
			ReferenceObject destObject,
			List<ReferenceObject> sourceObjects, List<ComplexHierarchyLink> hierarchyLinks)
		{
			// Exactly one of the two lists must be given, otherwise InvalidOperationException is
			// thrown.
			var needCopyObject = sourceObjects != null;
			var needCopyHierarchyLink = hierarchyLinks != null;

			if (objectsToCopyInfo == null)
				throw new ArgumentNullException(nameof(objectsToCopyInfo));

			if ((needCopyObject && needCopyHierarchyLink) || (!needCopyObject && !needCopyHierarchyLink))
				throw new InvalidOperationException();

			// A null destination makes the root key (null, true). Dictionary.Add throws if the
			// same destination is added twice.
			var parentKey = (destObject, destObject == null);

			if (needCopyObject)
				objectsToCopyInfo.Add(parentKey, sourceObjects.Select(x => (x, (ComplexHierarchyLink)null)).ToList());
			else
				objectsToCopyInfo.Add(parentKey, hierarchyLinks.Select(x => (x.ChildObject, x)).ToList());
		}

		#endregion
		
		#region CreateReferenceObject

		internal Reference.RootReferenceObject CreateRootReferenceObject()
		{
			return new Reference.RootReferenceObject(this);
		}

		internal virtual ReferenceObject GenerateNewReferenceObject(
			ReferenceObject parentObject, ClassObject classObject)
		{
			// Checks are run against the caller's parent before that parent is brought into this
			// reference.
			CheckLicense(classObject, true);

			ValidateNewReferenceObject(null, parentObject, classObject);

			if (parentObject != null && parentObject.Reference != this)
				parentObject = parentObject.CopyTo(this, false);

			ReferenceObject referenceObject = this.CreateInstanceOfReferenceObject(classObject);

			if (referenceObject == null)
				throw new ArgumentException(String.Format(Strings.Messages.ClassObjectIsNotSupportedError, classObject), nameof(classObject));

			// Initializes the base object with the parent; AfterInitialize then uses Root when no
			// parent is given.
			referenceObject._baseObject.Initialize(parentObject, classObject);
			
			referenceObject.AfterInitialize(parentObject ?? this.Root, null, true, false);

			return referenceObject;
		}

		/// <summary>
		/// Проверяет возможность добавления нового объекта в справочник.
		/// </summary>
		/// <param name="prototype">Прототип.</param>
		/// <param name="parentObject">Родительский объект.</param>
		/// <param name="classObject"> Класс нового объекта.</param>
		/// <returns>Возможно ли добавление данного объекта в <see cref="Reference"/>.</returns>
		public bool CanCreateReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject)
		{
			// Non-throwing form: returns false instead of raising the validation error.
			return ValidateNewReferenceObject(prototype, parentObject, classObject, false);
		}

		/// <summary>
		/// Проверяет возможность добавления нового объекта в справочник.
		/// </summary>
		/// <param name="prototype">Прототип.</param>
		/// <param name="parentObject">Родительский объект.</param>
		/// <param name="classObject"> Класс нового объекта.</param>
		public void ValidateNewReferenceObject(ReferenceObject prototype, ReferenceObject parentObject, ClassObject classObject)
		{
			// Throwing form of the same check; it returns nothing and fails only by exception.
			ValidateNewReferenceObject(prototype, parentObject, classObject, true);
		}

		#endregion

		#region Validate

		internal bool ValidateNewComplexHierarchyLink(
			ReferenceObject parentObject, ReferenceObject childObject,
			ClassObject childClass, bool throwOnError)
		{
			// For the root, parentObject is null and so is the class passed to the license check.
			if (!CheckLicense(parentObject?.Class, throwOnError)) // Все равно rootParamValue может быть null! Для корня параметр еще не устанавливался
			{
				return false;
			}

			// Class compatibility is checked only when the group supports classes and a parent
			// exists.
			if (this.ParameterGroup.SupportsClasses && parentObject != null && !parentObject.CanCreateChildObject(childClass))
			{
				if (throwOnError)
				{
					throw new ObjectClassesNotCompatibleException(this, childClass, parentObject);
				}

				return false;
			}

			// The virtual hook runs before the structure rights check; the base hook accepts
			// everything.
			if (!this.ValidateNewComplexHierarchyLinkCore(parentObject, childObject, childClass, throwOnError))
				return false;

			return this.ValidateNewComplexHierarchyLinkBase(parentObject, throwOnError);
		}

		/// <summary>
		/// Rejects a link to itself and any mix of prototype and non-prototype objects, then runs
		/// the class-based checks.
		/// </summary>
		internal bool ValidateNewComplexHierarchyLink(
			ReferenceObject parentObject, ReferenceObject childObject,
			bool throwOnError)
		{
			if (parentObject == childObject)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(String.Format(Strings.Messages.LinkToItselfNotSupportedError, parentObject));
				}

				return false;
			}

			if (!parentObject.IsPrototype && childObject.IsPrototype)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(String.Format(Strings.Messages.MovePrototypeToNotPrototypeObjectError, childObject, parentObject));
				}

				return false;
			}

			if (parentObject.IsPrototype && !childObject.IsPrototype)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(String.Format(Strings.Messages.MoveNotPrototypeToPrototypeObjectError, childObject, parentObject));
				}

				return false;
			}

			if (!this.ValidateNewComplexHierarchyLink(
				parentObject,
				childObject, childObject.Class, throwOnError))
			{
				return false;
			}

			// The stored hierarchy is queried only when the reference requires it, the parent is
			// not newly added and the child is not new.
			if (this.CheckHierarchyWhenChanging && !parentObject._baseObject.IsAdded && !childObject.IsNew)
			{
				switch (parentObject.CheckNewComplexLink(parentObject, childObject))
				{
					case SelroLia.DOCs.Data.CheckLinkResult.Exists:
						{
							// An existing link is allowed only for classes that support multiple
							// attachment; a recursion result is always rejected, and any other
							// result passes.
							if (!childObject.Class.SupportMultiAttachment)
							{
								if (throwOnError)
								{
									throw new InvalidOperationException(String.Format(Strings.Messages.ObjectAlreadyExistsInParentError, childObject, parentObject));
								}

								return false;
							}
						}
						break;

					case SelroLia.DOCs.Data.CheckLinkResult.Recursion:
						{
							if (throwOnError)
							{
								throw new InvalidOperationException(String.Format(Strings.Messages.HierarchyLinkRecursionError, childObject, parentObject));
							}

							return false;
						}
				}
			}

			return true;
		}

		private bool ValidateNewComplexHierarchyLinkBase(ReferenceObject parentObject, bool throwOnError)
		{
			// Groups without structure types accept any link. Otherwise an applied structure type,
			// an active structure and edit rights on it are all required.
			if (!this.ParameterGroup.SupportsStructureTypes)
				return true;

			var configSettings = this.ConfigurationSettings;

			if (!configSettings.ApplyStructureType || configSettings.ActiveStructure == null ||
				!configSettings.ActiveStructure.ValidateEditByCurrentUser(false))
			{
				if (throwOnError)
					throw new InvalidOperationException(Strings.Messages.NoRightsToEditCurrentStructure);

				return false;
			}

			return true;
		}

		protected virtual bool ValidateNewComplexHierarchyLinkCore(
			ReferenceObject parentObject, ReferenceObject childObject,
			ClassObject childClass, bool throwOnError)
		{
			return true;
		}

		internal virtual bool ValidateDeleteComplexHierarchyLink(ComplexHierarchyLink hierarchyLink, bool throwOnError)
		{
			// Deletion requires an active group; with design contexts, the link must belong to the
			// active context when there is one.
			if (this.ParameterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(Strings.Messages.RemoveObjectOfInnactiveReferenceError);
				}

				return false;
			}

			if (this.ParameterGroup.SupportsDesignContexts)
			{
				var context = this.ConfigurationSettings?.ActiveDesignContext;

				if (context != null && hierarchyLink.DesignContextId != context.Id)
				{
					if (throwOnError)
					{
						throw new InvalidOperationException(Strings.Messages.CannotDeleteHierarchyLinkCreatedInAnotherContext);
					}

					return false;
				}
			}

			// The same structure rights rule as in ValidateNewComplexHierarchyLinkBase applies to
			// deletion.
			if (!this.ParameterGroup.SupportsStructureTypes)
				return true;

			if (!this.ConfigurationSettings.ApplyStructureType || this.ConfigurationSettings.ActiveStructure == null ||
				!this.ConfigurationSettings.ActiveStructure.ValidateEditByCurrentUser(false))
			{
				if (throwOnError)
					throw new InvalidOperationException(Strings.Messages.NoRightsToEditCurrentStructure);

				return false;
			}

			return true;
		}

		#endregion

		#region References

		/// <summary>
		/// Maps a class, possibly from another reference, to this reference's class with the same
		/// Guid, reloading the class list first when asked.
		/// </summary>
		internal ClassObject GetActualClassObject(ClassObject source, bool reloadClasses = false)
		{
			if (reloadClasses)
				this.Classes.Load();

			return this.Classes.Find(source.Guid);
		}

		#endregion
	}
}
