using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.ClassSyncRules;
using SelroLia.DOCs.References.MasterDataBindings;
using SelroLia.DOCs.References.ReferenceSyncRules;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Synchronization.SyncData
{
	/// <summary>
	/// Runs a data-exchange rule on the objects its settings list: each source object becomes an object
	/// of the target reference its reference rule names ("[guid]" of ExternalPath), of the class its
	/// class rule names, with the parameters its parameter rules copy, linked to the source object
	/// through the target's link to the source reference, and child of the settings' attach-to object.
	/// </summary>
	public static class MasterDataBindingExtensions
	{
		public static Task<SyncDataResult> RunAsync(this MasterDataBindingReferenceObject masterDataBinding, DataExchangeSettings settings, CancellationToken token)
		{
			return Task.Run(() => masterDataBinding.Run(settings), token);
		}

		public static SyncDataResult Run(this MasterDataBindingReferenceObject masterDataBinding, DataExchangeSettings settings)
		{
			var result = new SyncDataResult();
			var parentObject = settings.AttachToObjects.FirstOrDefault();

			foreach (var sourceObject in settings.Objects)
			{
				var (dataRule, classRule) = FindRules(masterDataBinding, sourceObject);
				if (classRule is null)
				{
					result.AddError($"{Messages.SyncRuleError}: {sourceObject}");
					continue;
				}

				ReferenceObject createdObject = null;
				try
				{
					var targetReferenceInfo = masterDataBinding.Reference.Connection.ReferenceCatalog.Find(GetGuidFromPath(dataRule.ExternalPath.Value));
					var targetReference = targetReferenceInfo.CreateReference();
					if (settings["ConfigurationSettings"] is ConfigurationSettings configurationSettings)
					{
						targetReference.ConfigurationSettings = configurationSettings;
					}

					var targetClass = targetReference.Classes.Find(GetGuidFromPath(classRule.ExternalClassPath));
					// A target made from the source before (linked to it) is updated, not made again.
					var madeLink = sourceObject.Links.ToMany.FirstOrDefault(l => l.LinkGroup.SlaveGroup == targetReference.ParameterGroup);
					createdObject = madeLink is null ? null : sourceObject.GetObjects(madeLink.LinkGroup.Guid).FirstOrDefault();
					createdObject?.BeginChanges();
					createdObject ??= targetReference.CreateReferenceObject(parentObject, targetClass);

					foreach (var parameterRule in dataRule.ParameterElementsSyncRules)
					{
						if (ReferencePath.TryParse(parameterRule.Path.Value, sourceObject.Reference.ParameterGroup, out var sourcePath) && sourcePath.CurrentItem is ParameterPathItem
							&& ReferencePath.TryParse(parameterRule.ExternalPath.Value, targetReference.ParameterGroup, out var targetPath) && targetPath.CurrentItem is ParameterPathItem targetItem)
						{
							createdObject[targetItem.Parameter].Value = sourceObject.GetObjectValue(sourcePath, false).Value;
						}
					}

					// The created object keeps the object it was made from, where its reference links to the source's.
					var sourceLink = createdObject.Links.ToOne.FirstOrDefault(l => l.LinkGroup.SlaveGroup == sourceObject.Reference.ParameterGroup);
					if (sourceLink != null)
					{
						createdObject.SetLinkedObject(sourceLink.LinkGroup.Guid, sourceObject);
					}

					createdObject.EndChanges();
					result.AddResultObject(createdObject);
				}
				catch (Exception ex)
				{
					if (createdObject?.Changing == true)
					{
						createdObject.CancelChanges();
					}

					result.AddError(ex.Message);
				}
			}

			return result;
		}

		/// <summary>
		/// The first reference rule with a class rule for the object's class ("[guid]" of ClassPath).
		/// </summary>
		private static (DatasetSyncRuleReferenceObject dataRule, ClassSyncRuleReferenceObject classRule) FindRules(MasterDataBindingReferenceObject masterDataBinding, ReferenceObject sourceObject)
		{
			foreach (var dataRule in masterDataBinding.ReferenceSyncRules.AsList)
			{
				var classRule = dataRule.ClassSyncRules.AsList.FirstOrDefault(c => GetGuidFromPath(c.ClassPath) == sourceObject.Class.Guid);
				if (classRule != null)
				{
					return (dataRule, classRule);
				}
			}

			return (null, null);
		}

		private static Guid GetGuidFromPath(string path)
		{
			Guid.TryParse(path?.Trim('[', ']') ?? string.Empty, out var guid);
			return guid;
		}
	}
}
