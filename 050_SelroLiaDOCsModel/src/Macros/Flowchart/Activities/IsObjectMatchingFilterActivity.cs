/*
 * Workflow activity that tests whether every object taken from a variable matches a filter and
 * returns a boxed bool. The filter is built from the Reference and Filter arguments. Each object
 * is matched with the macro context, and the loop stops at the first object that fails.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class IsObjectMatchingFilterActivity : CodeActivity<object>, IReferenceActivity, IFilterActivity
	{
		public static readonly string Name = Texts.IsObjectMatchingFilterText;

		public IsObjectMatchingFilterActivity()
		{
			DisplayName = Name;
			Constraints.AddReference(this);
			Constraints.AddFilter(this);
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Filter { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, true);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				var referenceObjects = ActivityDataHelper.GetReferenceObjectValues(context, Object, false);

				// The using block disposes the filter on every path, including the early return
				// from inside the loop.
				using (var filter = ExpressionHelper.GetFilter(context, Reference, Filter, true))
				{
					var macroContext = context.GetMacroContext();
					// For objects A, B and C where B fails, C is never checked and false is
					// returned. An empty set skips the loop and returns true.
					foreach (var referenceObject in referenceObjects)
					{
						if (!filter.Match(referenceObject, macroContext))
							return false;
					}

					return true;
				}
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
