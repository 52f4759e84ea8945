/*
 * Workflow activity that writes a value into a property of one or more accessed objects. The path
 * parsing and the assignment itself are left to ObjectPropertyManager.SetPropertyValue.
 */
using System;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class AssignObjectPropertyActivity : AssignObjectPropertyActivityBase
	{
		public static readonly string Name = Texts.AssignObjectPropertyText;

		public AssignObjectPropertyActivity()
		{
			DisplayName = Name;
		}

		protected override void Execute(NativeActivityContext context, ObjectAccessor[] objects, string actionString, object value)
		{
			// A false result from the manager, whatever its cause, is reported as
			// ArgumentNullException naming actionString.
			if (!ObjectPropertyManager.SetPropertyValue(actionString, objects, value))
				throw new ArgumentNullException("actionString");
		}
	}
}
