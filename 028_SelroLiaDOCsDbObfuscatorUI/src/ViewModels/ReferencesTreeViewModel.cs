using System.Collections.Generic;
using DevExpress.Data.TreeList;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Models;

namespace SelroLia.DOCs.DbObfuscatorUI.ViewModels
{
	public class ReferencesTreeViewModel : DdoViewModel
	{
		/// <summary>
		/// Built in Initialize from Consts.SupportedParameterTypes, pre-marked from
		/// DdoSettings.ExcludeParameterTypes; it keeps the exclusions while UpdateDdoSettings
		/// clears that set.
		/// </summary>
		public List<ObfuscationParameterTypeInfo> ObfuscationParameterTypes { get; private set; }
		/// <summary>
		/// Backed by the base class's GetValue/SetValue storage, so assigning a new list notifies
		/// the view.
		/// </summary>
		public List<ReferenceInfoNode> ReferenceInfoCollection
		{
			get { return GetValue<List<ReferenceInfoNode>>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// Decides whether checked nodes land in the included lists or the excluded lists.
		/// </summary>
		public bool UseIncluded
		{
			get { return DdoSettings.UseIncluded; }
			set
			{
				if (DdoSettings.UseIncluded != value)
				{
					DdoSettings.UseIncluded = value;
					RaisePropertyChanged(nameof(UseIncluded));
				}
			}
		}

		[Command]
		public void CustomNodeSort(TreeViewCustomNodeSortEventArgs e)
		{
			// Ordering is delegated to ReferenceInfoNode.CompareTo; setting Handled makes this
			// result replace the control's own sort.
			e.Result = ((((TreeListNodeBase)e.Node1).Content as ReferenceInfoNode).CompareTo(((TreeListNodeBase)e.Node2).Content as ReferenceInfoNode));
			e.Handled = true;
		}

		[Command]
		public void ExpandAllTreeNodes(TreeViewControl treeViewControl)
		{
			// The null-conditional call makes the command do nothing when no control is passed.
			treeViewControl?.ExpandAllNodes();
		}

		[Command]
		public void CollapseAllTreeNodes(TreeViewControl treeViewControl)
		{
			treeViewControl?.CollapseAllNodes();
		}

		[Command]
		public void UncheckAllTreeNodes(TreeViewControl treeViewControl)
		{
			treeViewControl?.UncheckAllNodes();
		}

		/// <summary>
		/// With no tree loaded, the method returns and DdoSettings keeps its previous lists;
		/// otherwise every list is rebuilt from scratch.
		/// </summary>
		public void UpdateDdoSettings()
		{
			if (ReferenceInfoCollection == null)
			{
				return;
			}

			CleanDdoSettingsCollections();

			ReferenceInfoCollection.ForEach(AddObfuscationDataToDdoSettings);

			// This step must follow the clearing step, which emptied ExcludeParameterTypes along
			// with the reference lists.
			AddParameterTypesExcludeDataToDdoSettings();
		}

		public override void Initialize()
		{
			//Получаем все возможные типы параметров
			ObfuscationParameterTypes = new List<ObfuscationParameterTypeInfo>();
			foreach (ParameterTypeId parameterType in Consts.SupportedParameterTypes)
			{
				var isExcluded = DdoSettings.ExcludeParameterTypes.Contains(parameterType);
				ObfuscationParameterTypes.Add(new ObfuscationParameterTypeInfo(parameterType, isExcluded));
			}
			// The view has bound the list before the window's Loaded runs this.
			RaisePropertyChanged(nameof(ObfuscationParameterTypes));
		}

		public override void UpdateProperties()
		{
			// UseIncluded is the only DdoSettings value mirrored here, so it is re-announced to
			// refresh the binding.
			RaisePropertyChanged(nameof(UseIncluded));
		}

		private void CleanDdoSettingsCollections()
		{
			DdoSettings.IncludedReferences.Clear();
			DdoSettings.ExcludedReferences.Clear();
			DdoSettings.TruncateReferences.Clear();
			DdoSettings.ObfuscateParameters.Clear();
			DdoSettings.ExcludedParameters.Clear();
			DdoSettings.ClearParameters.Clear();
			DdoSettings.ExcludeParameterTypes.Clear();
		}

		private void AddObfuscationDataToDdoSettings(ReferenceInfoNode node)
		{
			switch (node.TreeNodeType)
			{
				case TreeNodeType.Folder:
					// Descends unless both marks are explicitly false; for example, IsChecked
					// false with IsTruncate null still visits the children.
					if (NodeIsUndefinedOrChecked(node) || NodeIsUndefinedOrTruncate(node))
					{
						node.Children.ForEach(child => AddObfuscationDataToDdoSettings(child));
					}

					break;
				case TreeNodeType.Reference:

					CollectDataFromReference(node);

					// When both marks are definite, the reference's own GUID decides everything
					// and its children are skipped; if either mark is null, the children are
					// walked too.
					if (node.IsChecked != null && node.IsTruncate != null)
					{
						break;
					}

					node.Children.ForEach(child => AddObfuscationDataToDdoSettings(child));
					break;

				case TreeNodeType.ParameterGroup:
					// A parameter group records no GUID of its own, only its children's.
					CollectDataFromParameterGroup(node);
					break;

				default:
					// Any other node type is treated as a leaf parameter or link.
					CollectDataFromParameterOrLink(node);
					break;
			}
		}

		private void CollectDataFromReference(ReferenceInfoNode node)
		{
			// References are stored as GUID strings, while parameters are stored as Guid values.
			var guid = node.Guid.ToString();

			// Only an explicit true is recorded; null and false add nothing.
			if (node.IsChecked != null)
			{
				if (node.IsChecked.Value)
				{
					if (UseIncluded)
					{
						DdoSettings.IncludedReferences.Add(guid);
					}
					else
					{
						DdoSettings.ExcludedReferences.Add(guid);
					}
				}
			}

			if (node.IsTruncate != null)
			{
				if (node.IsTruncate.Value)
				{
					DdoSettings.TruncateReferences.Add(guid);
				}
			}
		}

		private void CollectDataFromParameterGroup(ReferenceInfoNode node)
		{
			// Uses the same skip rule as folders, but the children are treated directly as leaves
			// without further recursion.
			if (NodeIsUndefinedOrChecked(node) || NodeIsUndefinedOrTruncate(node))
			{
				//Выбираем включенные или исключенные параметры
				foreach (var parameter in node.Children)
				{
					CollectDataFromParameterOrLink(parameter);
				}
			}
		}

		private static bool NodeIsUndefinedOrChecked(ReferenceInfoNode node)
		{
			// A null mark counts as possibly set, because some children may be marked.
			return node.IsChecked == null || node.IsChecked.Value;
		}

		private static bool NodeIsUndefinedOrTruncate(ReferenceInfoNode node)
		{
			return node.IsTruncate == null || node.IsTruncate.Value;
		}

		private void CollectDataFromParameterOrLink(ReferenceInfoNode node)
		{
			if (node.IsChecked != null)
			{
				if (node.IsChecked.Value)
				{
					if (UseIncluded)
					{
						DdoSettings.ObfuscateParameters.Add(node.Guid);
					}
					else
					{
						DdoSettings.ExcludedParameters.Add(node.Guid);
					}
				}
			}

			// The truncate mark is independent of the check mark, so one node can land in both the
			// parameter list and ClearParameters.
			if (node.IsTruncate != null)
			{
				if (node.IsTruncate.Value)
				{
					DdoSettings.ClearParameters.Add(node.Guid);
				}
			}
		}

		private void AddParameterTypesExcludeDataToDdoSettings()
		{
			foreach (var parameterType in ObfuscationParameterTypes)
			{
				// Only the types the user marked as excluded are added back.
				if (parameterType.IsExcluded)
				{
					DdoSettings.ExcludeParameterTypes.Add(parameterType.ParameterTypeId);
				}
			}
		}
	}
}
