/*
 * Workflow activity that makes a full copy of the object held in a variable and returns what
 * GetFullCopy yields. Optional string values are passed along, and it takes no parent or class
 * arguments.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class FullCopyObjectActivity : CodeActivity<object>
	{
		public static readonly string Name = Texts.CreateFullCopyObjectText;

		public FullCopyObjectActivity()
		{
			DisplayName = Name;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[DefaultValue(null)]
		public InArgument<IEnumerable<string>> Values { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, false);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				// The source accessor is required at run time, in addition to the accessor check
				// made when metadata is cached.
				var obj = ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
				// A null Values result becomes an empty list, so GetFullCopy never receives a null
				// array.
				var values = Values.Get(context) ?? new List<string>();

				return obj.GetFullCopy(values.ToArray());
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
