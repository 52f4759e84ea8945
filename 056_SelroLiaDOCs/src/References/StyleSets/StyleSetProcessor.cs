/*
 * Resolves which style set applies to a project element and supplies the chart style. The search
 * first tries the project manager's own style set and then the element's style set in the static
 * cache. After that it tries the nearest ancestor whose set is marked inherited, and finally a
 * global default named by a Guid in the global parameters. The global set and its Guid are cached
 * on the instance and dropped when the parameter names a different set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.GlobalParameters;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.Styles;
using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.References.StyleSets
{
	public class StyleSetProcessor
	{
		private readonly ProjectManager _projectManager;
		private ReferencesStorage _referenceCache;
		/// <summary>
		/// Guid of the cached global set; stays empty until a valid, non-empty Guid is read from
		/// the global parameters.
		/// </summary>
		private Guid _globalStyleSetGuid;
		private StyleSetObject _globalStyleSet;
		private readonly Guid _globalStyleSetParameterGuid = new Guid("540c4a0d-3deb-4e12-b260-44916d2d155d");

		public StyleSetProcessor(ProjectManager projectManager, ReferencesStorage referenceCache = null)
		{
			_projectManager = projectManager;
			_referenceCache = referenceCache;
		}

		public StyleChartObject GetChartStyle()
		{
			if (_projectManager == null)
			{
				return null;
			}

			var styleSet = _projectManager.Style;
			if (styleSet != null)
			{
				return styleSet.GetChartStyle();
			}

			var project = _projectManager.Project;

			//предзагрузка стилей
			UpdateStyleSetInStorage(project);

			// Read only after the preload above has loaded the project's style set link. Unlike
			// GetStyleSet, this path checks the project alone, not its ancestors.
			styleSet = project.GetStyleSetFromStaticCache();
			if (styleSet != null)
			{
				return styleSet.GetChartStyle();
			}

			styleSet = GetGlobalStyleSet(project.Reference);
			return styleSet?.GetChartStyle();
		}

		/// <summary>
		/// Loads the project's style set link into the reference, adding the storage's static
		/// references to the load settings when a storage exists. A project with no such link, or
		/// with no link reference, is left as it is.
		/// </summary>
		private void UpdateStyleSetInStorage(Project project)
		{
			var reference = project.Reference;
			var styleSetRelationKey = ProjectManagementReferenceObject.RelationKeys.StyleSet;
			var styleSetLink = project.Links.ToOne.Find(styleSetRelationKey);
			if (styleSetLink?.LinkReference == null)
			{
				return;
			}

			var settings = new LoadSettings(reference.ParameterGroup);
			settings.AddRelation(styleSetRelationKey);

			var storage = reference.FindStorageInReference();
			if (storage != null)
			{
				SelroLia.DOCs.Utils.ReferenceCache.SetStaticReferencesInLoadSettings(storage, settings);
			}

			var objects = new List<ReferenceObject>
			{
				project
			};

			reference.LoadLinks(objects, settings);
		}

		public StyleSetObject GetStyleSet(ProjectElement projectElement)
		{
			if (projectElement == null)
			{
				return null;
			}

			var styleSet = _projectManager?.Style;
			if (styleSet != null)
			{
				return styleSet;
			}

			styleSet = projectElement.GetStyleSetFromStaticCache();
			if (styleSet != null)
			{
				return styleSet;
			}

			var parent = projectElement;
			while (parent.Parent != null)
			{
				parent = parent.Parent;
				styleSet = parent.GetStyleSetFromStaticCache();
				// An ancestor's set counts only when it is marked inherited, while the element's
				// own cached set is taken either way.
				if (styleSet != null && styleSet.IsInherited)
				{
					return styleSet;
				}
			}

			styleSet = GetGlobalStyleSet(projectElement.Reference);
			if (styleSet == null)
			{
				LogWriterLight.Instance.WriteToLogFile(SelroLia.DOCs.Resources.ProjectManagement.Messages.StylesSetsNotFound, "Info");
			}

			return styleSet;
		}

		private StyleSetObject GetGlobalStyleSet(Reference reference)
		{
			var connection = reference.Connection;

			var globalParamsReference = connection.References.GlobalParameters;
			if (globalParamsReference != null && globalParamsReference.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal)
			{
				var globalStyleSetParameter = globalParamsReference.Find(_globalStyleSetParameterGuid);
				if (globalStyleSetParameter != null)
				{
					Guid globalStyleSetGuid;
					// On a failed parse TryParse leaves the Guid empty, so after the log line the
					// check below keeps the cached Guid and set.
					if (!Guid.TryParse(globalStyleSetParameter.Value.GetString(), out globalStyleSetGuid))
					{
						LogWriterLight.Instance.WriteToLogFile(SelroLia.DOCs.Resources.ProjectManagement.Messages.GlobalDefaultStyleSetGuidWrongFormat, "Info");
					}
					if (globalStyleSetGuid != Guid.Empty && _globalStyleSetGuid != globalStyleSetGuid)
					{
						_globalStyleSet = null;
						_globalStyleSetGuid = globalStyleSetGuid;
					}
				}
			}

			if (_globalStyleSet == null)
			{
				var referenceInfo = connection.ReferenceCatalog.Find(StyleSetsReference.ReferenceId);
				if (referenceInfo != null && referenceInfo.ActivityStatus == GroupActivityStatus.Normal)
				{
					if (_referenceCache == null)
					{
						_referenceCache = reference?.FindStorageInReference();
					}

					if (_globalStyleSetGuid != default(Guid))
					{
						_globalStyleSet = _referenceCache?.Get(referenceInfo, true).Find(_globalStyleSetGuid) as StyleSetObject;
					}

					if (_globalStyleSet != null)
					{
						return _globalStyleSet;
					}

					LogWriterLight.Instance.WriteToLogFile(SelroLia.DOCs.Resources.ProjectManagement.Messages.DefaultStyleSetNotFound, "Info");

					// Falls back to the first style set in the reference and caches it. Later
					// calls then return it without retrying the Guid until the parameter names a
					// different set.
					_globalStyleSet = _referenceCache?.Get(referenceInfo, true).Objects.FirstOrDefault() as StyleSetObject;
				}
			}

			return _globalStyleSet;
		}
	}
}
