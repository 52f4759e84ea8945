/*
 * Workflow activity that returns the value of the variable named by Object as it is, without
 * wrapping it in a macro object. The variable is checked when metadata is cached as holding a
 * reference-object accessor. Any failure is wrapped in ActivityException.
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
	public sealed class ObjectActivity : CodeActivity<object>
	{
		public static readonly string Name = Texts.GetVariableObjectText;

		public ObjectActivity()
		{
			DisplayName = Name;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, true);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// The raw variable value is returned directly; unlike the creating activities, it
				// is not passed through the macro context.
				return ActivityDataHelper.GetVariableValue(context, Object, false);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
