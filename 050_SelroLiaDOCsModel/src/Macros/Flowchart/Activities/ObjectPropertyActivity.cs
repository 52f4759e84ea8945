/*
 * Workflow activity that reads a property of an accessed object through
 * ObjectPropertyManager.GetPropertyValue. The base class supplies the object, the action string
 * and the link name.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class ObjectPropertyActivity : ObjectPropertyActivityBase, IReferenceActivity
	{
		public static readonly string Name = Texts.GetObjectPropertyText;

		public ObjectPropertyActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Reference is declared here for IReferenceActivity, but Execute never reads it.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		protected override object Execute(NativeActivityContext context, ObjectAccessor referenceObject, string actionString, string linkName)
		{
			object result;
			// A false result from the manager becomes ArgumentNullException naming actionString,
			// and the result is not returned.
			if (!ObjectPropertyManager.GetPropertyValue(actionString, referenceObject, out result, linkName))
				throw new ArgumentNullException("actionString");

			return result;
		}
	}
}
