/*
 * Workflow activity that finds a single object in a reference and returns it wrapped by the macro
 * context. The reference and the object are resolved from designer arguments through
 * ExpressionHelper. The search mode decides whether ordinary objects or prototypes are searched.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class SelectObjectActivity : CodeActivity<object>, IReferenceActivity, ISearchModeActivity,
		IReferenceObjectActivity
	{
		public static readonly string Name = Texts.GetObjectText;

		public SelectObjectActivity()
		{
			DisplayName = Name;
			Constraints.AddReference(this);
			// Constraints are registered for both the reference and the chosen object.
			Constraints.AddReferenceObject(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> SearchMode { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ReferenceObject { get; set; }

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

				var searchMode = ExpressionHelper.GetEnumValue(context, SearchMode, SearchModeActionType.Objects);
				// For example, SearchMode Prototypes on a reference whose SupportsPrototypes is
				// false gives prototypes = false, so ordinary objects are searched.
				var prototypes = referenceInfo.Description.SupportsPrototypes && searchMode == SearchModeActionType.Prototypes;

				// The object is looked up within the resolved reference, using the same prototypes
				// flag.
				var referenceObject = ExpressionHelper.FindReferenceObject(context, referenceInfo, ReferenceObject, prototypes);

				return context.GetMacroContext().CreateObject(referenceObject);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
