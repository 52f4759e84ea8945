/*
 * Base for flowchart code activities that create a child object inside a technological object
 * named by the Object variable, with PrototypeObject as a second variable. Subclasses supply the
 * expected object kind.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities.Base
{
	public abstract class CreateChildrenObjectInTechnologicalObjectActivityBase : CodeActivity<object>
	{
		protected abstract TechnologicalDefaultSupportedType ObjectDefaultType { get; }

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> PrototypeObject { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			// Checks that the Object variable matches ObjectDefaultType before the base class
			// gathers the arguments; PrototypeObject is not checked here.
			metadata.VerifyAccessorVariable(Object, ObjectDefaultType);

			base.CacheMetadata(metadata);
		}
	}
}
