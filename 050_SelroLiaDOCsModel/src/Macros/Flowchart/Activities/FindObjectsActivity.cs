/*
 * Workflow activity that loads objects from a reference and returns either the whole list or only
 * its first element as macro objects. A filter is optional. The search mode can switch the search
 * to prototypes, but only when the reference supports them.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class FindObjectsActivity : CodeActivity<object>, IReferenceActivity, IFilterActivity, ISearchModeActivity,
		IIsOneModeActivity
	{
		public static readonly string Name = Texts.FindObjectsText;

		public FindObjectsActivity()
		{
			DisplayName = Name;
			// IsOne starts as false, so the whole list is returned unless the designer sets it.
			IsOne = new InArgument<bool>(false);
			Constraints.AddReference(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Filter { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> SearchMode { get; set; }

		[DefaultValue(false)]
		public InArgument<bool> IsOne { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// SearchMode is registered as an enum argument over SearchModeActionType, labelled
			// with the search-mode text.
			EnumManager.CacheMetadata<SearchModeActionType>(ref metadata, SearchMode, Texts.SearchModeText);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				var referenceInfo = ExpressionHelper.FindReference(context, Reference);

				// Objects is used as the fallback when SearchMode gives no value.
				var searchMode = ExpressionHelper.GetEnumValue(context, SearchMode, SearchModeActionType.Objects);
				// Prototypes mode on a reference without prototype support quietly searches
				// ordinary objects instead.
				var prototypes = referenceInfo.Description.SupportsPrototypes && searchMode == SearchModeActionType.Prototypes;

				List<ReferenceObject> referenceObjects;
				// The cast to object bypasses any overloaded ==, so this tests whether the Filter
				// expression itself is unset. Without a filter, all objects are loaded through
				// RecursiveLoad; with one, the filter is disposed after Find.
				if ((object)Filter.Expression == null)
					referenceObjects = referenceInfo.CreateReference(prototypes).Objects.RecursiveLoad();
				else
					using (var filter = ExpressionHelper.GetFilter(context, referenceInfo, Filter, true))
						referenceObjects = referenceInfo.CreateReference(prototypes).Find(filter);

				if (IsOne.Get(context))
				{
					// An empty result gives null here, and that null is still passed to
					// CreateObject.
					var referenceObject = referenceObjects.FirstOrDefault();
					return context.GetMacroContext().CreateObject(referenceObject);
				}

				return context.GetMacroContext().CreateObjects(referenceObjects);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
