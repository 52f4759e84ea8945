/*
 * Workflow activity that copies the object held in a variable and returns whatever GetCopy yields.
 * The source accessor is required and the parent accessor is optional. The class argument holds a
 * serialized catalog entry that is resolved to a class name. Values supplies extra strings that
 * are passed to the copy as an array.
 */
using System;
using System.ComponentModel;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class CopyObjectActivity : CodeActivity<object>
	{
		public static readonly string Name = Texts.CreateCopyObjectText;

		public CopyObjectActivity()
		{
			DisplayName = Name;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> ParentObject { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> ClassObject { get; set; }

		[DefaultValue(null)]
		public InArgument<IEnumerable<string>> Values { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// Only Object is verified when metadata is cached. ParentObject, ClassObject and
			// Values are not checked there.
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, false);
			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			try
			{
				var obj = ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
				// A missing parent is allowed here; the parent accessor may be null when passed to
				// GetCopy.
				var parentObject = ActivityDataHelper.GetObjectAccessorValue(context, ParentObject, false);
				var classGuid = ClassObject.Get(context);
				// If deserialization yields anything other than a ClassObject, className becomes
				// null and is passed on as null.
				var className = (ReferenceCatalogHelper.DeSerialize(context.GetConnection(), classGuid) as SelroLia.DOCs.Model.Classes.ClassObject)?.Name;
				// A null Values result is replaced by an empty list, so GetCopy gets an empty
				// array rather than null.
				var values = Values.Get(context) ?? new List<string>();

				return obj.GetCopy(className, parentObject, values.ToArray());
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
