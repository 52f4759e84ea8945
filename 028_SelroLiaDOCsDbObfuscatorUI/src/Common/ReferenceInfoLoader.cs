using System.Collections.Generic;
using System;
using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Extensions;
using SelroLia.DOCs.DbObfuscatorUI.Models;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	public static class ReferenceInfoLoader
	{
		/// <summary>
		/// Overwritten on every GetReferences call, so the helpers always see the values of the
		/// latest call.
		/// </summary>
		private static DdoSettings _ddoSettings;
		private static ForbiddenRepository _forbiddenRepository;

		/// <summary>Получить список связей.</summary>
		/// <param name="databaseInfo">Данные о базе данных.</param>
		/// <param name="settings">Настройки обфускатора.</param>
		/// <param name="forbiddenRepository">Репозиторий с запрещёнными связями и параметрами.</param>
		public static List<ReferenceInfoNode> GetReferences(
			DatabaseInfo databaseInfo,
			DdoSettings                                          settings,
			ForbiddenRepository 	                           forbiddenRepository)
		{
			_ddoSettings = settings;
			_forbiddenRepository = forbiddenRepository;
			
			databaseInfo.Database.CommandTimeout = 36000;
			List<ReferenceCatalogFolder> referenceCatalogFolders;
			ParameterGroupCollection     parameterGroupCollection;
			// Both gateway calls run inside the session and the administrator session, and their
			// results are used only after both scopes close.
			using (databaseInfo.Database.CreateSession())
			{
				using (var administratorSessionData = ClientSessionData.CreateLightweightAdministratorSession())
				{
					referenceCatalogFolders = new ReferenceCatalogGateway(databaseInfo.Database, administratorSessionData).GetReferenceCatalog(true, false);
					parameterGroupCollection = new ParameterGroupsGateway(databaseInfo.Database, administratorSessionData).GetAllParameterGroups(true, false, true);
				}
			}

			// Icons are cached under the group Id as a string before the tree is built.
			CacheIcons(parameterGroupCollection);
			
			return GetReferenceTreeNodes(referenceCatalogFolders, parameterGroupCollection);
		}

		/// <summary>Кэшировать иконки.</summary>
		private static void CacheIcons(ParameterGroupCollection parameterGroupCollection)
		{
			IEnumerable<ParameterGroup> nodes = parameterGroupCollection.Where(p => p.GroupType == ParameterGroupType.Reference);

			foreach (ParameterGroup referenceGroup in nodes)
			{
				ImageStorage.AddToCache(referenceGroup.Key.Id.ToString(), referenceGroup.Icon);
			}
		}

		/// <summary>Получить древовидную структуру связей.</summary>
		/// <param name="parameterGroups">Группы параметров с группами параметров и параметрами.</param>
		private static List<ReferenceInfoNode> GetReferenceTreeNodes(IEnumerable<ReferenceCatalogFolder> referenceCatalogFolders, ParameterGroupCollection parameterGroups)
		{
			// Folders registered by Id, so that a later folder can find its parent. A folder whose
			// parent was not registered earlier in the enumeration is dropped, and so are its
			// descendants.
			Dictionary<int, ReferenceInfoNode> addedFolders = new Dictionary<int, ReferenceInfoNode>();
			List<ReferenceInfoNode>            root = new List<ReferenceInfoNode>();
			
			foreach (ReferenceCatalogFolder catalog in referenceCatalogFolders)
			{
				// ParentId 0 marks the root catalog: no folder node is made and its references go
				// straight into the returned list. ParentId 1 makes a folder a top-level entry.
				bool isRoot = catalog.ParentId == 0;
				ReferenceInfoNode folder = isRoot ? null : catalog.ToReferenceInfoNode();
				
				foreach (ReferenceCatalogItem item in catalog.Items)
				{
					ReferenceInfoNode reference = item.ToReferenceInfoNode();
					// Linear search for the parameter group whose Id equals the catalog item Id.
					// Items without such a group are skipped entirely.
					ParameterGroup referenceParameterGroup = parameterGroups.FirstOrDefault
						(pGroup => pGroup.Key.Id == reference.Id);
					
					if (referenceParameterGroup == null)
						continue;

					if (!isRoot)
					{
						reference.ConnectToParent(folder);
					}

					// A reference matches a list by Guid, Id, table name or caption. Guid, table
					// name and caption ignore case, while the Id uses the list's own Contains.
					reference.IsForbidden = CheckListToContainsReference(_forbiddenRepository.ForbiddenReferences, referenceParameterGroup);

					// A forbidden reference keeps both flags false and gets no children, but it
					// stays attached to its folder or the root list.
					if (reference.IsForbidden)
					{
						reference.IsChecked = false;
						reference.IsTruncate = false;

						if (isRoot)
						{
							root.Add(reference);
						}
					}
					else
					{
						// With UseIncluded the flag means "listed in IncludedReferences".
						// Otherwise it means "listed in ExcludedReferences".
						reference.IsChecked = _ddoSettings.UseIncluded 
							? CheckListToContainsReference(_ddoSettings.IncludedReferences, referenceParameterGroup ) 
							: CheckListToContainsReference(_ddoSettings.ExcludedReferences, referenceParameterGroup);
	
						reference.IsTruncate = CheckListToContainsReference(_ddoSettings.TruncateReferences, referenceParameterGroup);
						// The reference's own flags are set first because SetBooleans and the
						// table groups read the parent's flags. The children are attached before
						// UpdateBooleansFromChildren so the derived values can see them.
						AddParametersToParentNode(referenceParameterGroup.Parameters, reference);
						AddReferenceParameterGroupsAndLinks(reference, parameterGroups);
						UpdateBooleansFromChildren(reference);
						
						if (isRoot)
						{
							root.Add(reference);	
	                    }
					}
				}
					
				if (!isRoot)
				{
					// Runs after all the folder's references are processed, so the folder reflects
					// its non-forbidden references.
					UpdateBooleansFromChildren(folder);
					
					if (catalog.ParentId == 1)
					{
						root.Add(folder);
					}
					else if (addedFolders.TryGetValue(catalog.ParentId, out var parentFolder))
					{
						parentFolder.Children.Add(folder);
						folder.Parent = parentFolder;
					}
					else
					{
						continue;
					}

					addedFolders[folder.Id] = folder;
				}
			}
			
			return root;
		}

		/// <summary> Добавить вложенные группы параметров и ссылки к родительской. </summary>
		/// <param name="reference">Родительская ссылка.</param>
		/// <param name="parameterGroups">Группы параметров с группами параметров и параметрами.</param>
		private static void AddReferenceParameterGroupsAndLinks(ReferenceInfoNode reference, ParameterGroupCollection parameterGroups)
		{
			// Scans every group for those whose master group is this reference. Group types other
			// than the three handled cases are ignored.
			IEnumerable<ParameterGroup> nestedGroups = parameterGroups.Where(pGroup => pGroup.GetMasterGroupId() == reference.Id);
			foreach (var group in nestedGroups)
			{
				switch (group.GroupType)
				{
					case ParameterGroupType.Table:
					case ParameterGroupType.TableOneToMany:
					{
						ReferenceInfoNode parameterGroup = group.ToReferenceInfoNodeGroup();
						
						parameterGroup.ConnectToParent(reference);

						
						// Table groups inherit the reference's flags before their parameters are
						// added, so the parameters of a checked group become checked.
						parameterGroup.IsChecked = reference.IsChecked;
						parameterGroup.IsTruncate = reference.IsTruncate;
						AddParametersToParentNode(group.Parameters, parameterGroup);
						UpdateBooleansFromChildren(parameterGroup);
						break;
					}
					case ParameterGroupType.Link:
					{
						ReferenceInfoNode link = group.ToReferenceInfoNodeLink();
						link.ConnectToParent(reference);
						
						// A link is a leaf and is flagged like a parameter.
						SetBooleans(link);
						break;
					}
				}
			}
		}
		
		/// <summary> Добавить вложенные параметры к родительской. </summary>
		/// <param name="parameterInfos">Коллекция стандартных параметров.</param>
		/// <param name="parent">Родительский узел.</param>
		private static void AddParametersToParentNode(ParameterInfoCollection parameterInfos, ReferenceInfoNode parent)
		{
			foreach (ParameterInfo parameterInfo in parameterInfos)
			{
				ReferenceInfoNode parameter = parameterInfo.ToReferenceInfoNode();
				parameter.ConnectToParent(parent);
					
				SetBooleans(parameter);
			}
		}

		/// <summary>Установить стандартные параметрам обфускации.</summary>
		/// <param name="parameter">Параметра.</param>
		private static void SetBooleans(ReferenceInfoNode parameter)
		{
			// Parameters and links are matched against the forbidden list by Guid only.
			parameter.IsForbidden = _forbiddenRepository.ForbiddenParameters.Contains(parameter.Guid);
			if (parameter.IsForbidden)
			{
				parameter.IsChecked = false;
				parameter.IsTruncate = false;
			}
			else
			{
				if (parameter.Parent.IsChecked == true)
					parameter.IsChecked = true;
				else
					SetIsChecked(parameter);
					
				// Truncation follows the same rule: a true parent forces true, otherwise the flag
				// depends on ClearParameters.
				parameter.IsTruncate = parameter.Parent.IsTruncate == true 
					?
					true
					: _ddoSettings.ClearParameters.Contains(parameter.Guid);
			}
		}

		/// <summary>Обновить состояние узлов исходя из состояния нижних.</summary>
		/// <param name="node">Узел, булевы переменные которого надо проверить..</param>
		private static void UpdateBooleansFromChildren(ReferenceInfoNode node)
		{
			// A flag that is already true is never lowered by its children. Otherwise the result
			// is false if all non-forbidden children are false, true if all are true, and null if
			// they differ. For example, children with true and false give null.
			if (node.IsChecked != true)
				node.IsChecked = GetIsCheckedFromChildren(node);

			if (node.IsTruncate != true)
				node.IsTruncate = GetIsTruncatedFromChildren(node);
		}
		
		/// <summary> Получить обфусцировать ли узел исходя из нижних узлов. </summary>
		/// <param name="node">Узел.</param>
		private static bool? GetIsCheckedFromChildren(ReferenceInfoNode node) => AllChildrenAreNotChecked(node) 
			? (bool?)false : AllChildrenAreChecked(node) ? true :(bool?) null;

		/// <summary> Получить обрезать ли узел исходя из нижних узлов. </summary>
		/// <param name="node">Узел.</param>
		private static bool? GetIsTruncatedFromChildren(ReferenceInfoNode node)  => AllChildrenAreNotTruncate(node) 
			? (bool?)false : AllChildrenAreTruncate(node) ? true : (bool?)null;

		/// <summary> Проверить, что все нижние не обфусцированы. </summary>
		private static bool AllChildrenAreNotChecked(ReferenceInfoNode node)
		{
			// With no Children collection, this check and its three companions all return false,
			// so both derived flags become null.
			if (node.Children == null)
				return false;
			
			// If every child is forbidden or there are no children, All is true on the empty
			// sequence, so the derived flag becomes false rather than null.
			return node.Children.Where(n => !n.IsForbidden).All(n => n.IsChecked is false);
		}

		/// <summary> Проверить, что все нижние обфусцированы. </summary>
		private static bool AllChildrenAreChecked(ReferenceInfoNode node)
		{
			if (node.Children == null)
				return false;
			
			// Children with a null flag fail both this check and the "all false" check, so any
			// mixed child yields null for the parent.
			return node.Children.Where(n => !n.IsForbidden).All(n => n.IsChecked is true);
		}

		/// <summary> Проверить, что все нижние не обрезаны. </summary>
		private static bool AllChildrenAreNotTruncate(ReferenceInfoNode node)
		{
			if (node.Children == null)
				return false;
			
			// Same filtering as the IsChecked checks: forbidden children never affect the parent's
			// truncate flag.
			return node.Children.Where(n => !n.IsForbidden).All(n => n.IsTruncate is false);
		}

		/// <summary> Проверить, что все нижние обрезаны. </summary>
		private static bool AllChildrenAreTruncate(ReferenceInfoNode node)
		{
			if (node.Children == null)
				return false;
			
			// Because the "all false" check is evaluated first, an empty filtered set yields false
			// here too, never true.
			return node.Children.Where(n => !n.IsForbidden).All(n => n.IsTruncate is true);
		}
		
		/// <summary>Задать начальное состояние обфускации параметра из настроек.</summary>
		/// <param name="parameter">Параметр для проверки.</param>
		private static void SetIsChecked(ReferenceInfoNode parameter)
			=> parameter.IsChecked = _ddoSettings.UseIncluded
				? _ddoSettings.ObfuscateParameters.Contains(parameter.Guid)
				: _ddoSettings.ExcludedParameters.Contains(parameter.Guid);
		
		/// <summary>Проверить, содержит ли список уся информацию о группе параметров (по guid, id, имени таблицы или имени).</summary>
		/// <param name="comparisonList">Список для сравнения.</param>
		/// <param name="referenceParameterGroup">Группа параметров ссылки.</param>
		private static bool CheckListToContainsReference(ICollection<string> comparisonList,
			ParameterGroup referenceParameterGroup)
			=> comparisonList.Contains(referenceParameterGroup.Key.Guid.ToString(), StringComparer.OrdinalIgnoreCase) 
			   || comparisonList.Contains(referenceParameterGroup.Key.Id.ToString())
			   || comparisonList.Contains(referenceParameterGroup.TableName, StringComparer.OrdinalIgnoreCase)
			   || comparisonList.Contains(referenceParameterGroup.Caption, StringComparer.OrdinalIgnoreCase);
	}
}
