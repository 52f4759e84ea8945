/*
 * Activity that reads one property of a technological step in a flowchart macro. Execute reads the
 * IndexName argument and passes it to TechnologicalStepPropertyManager.GetPropertyValue. The
 * action string and link name go with it. A false return is turned into an exception.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	/// <summary>
	/// Действие, реализующее получение значения свойства объекта ТП для перехода.
	/// </summary>
	public sealed class TechnologicalStepPropertyActivity : TechnologicalObjectPropertyActivityBase, IIndexNameActivity
	{
		/// <summary>
		/// Имя действия.
		/// </summary>
		public static readonly String Name = "Получить свойство перехода";

		/// <inheritdoc/>
		public TechnologicalStepPropertyActivity()
		{
			// The static Name becomes the caption of every new instance.
			this.DisplayName = Name;
		}

		/// <summary>
		/// Hidden from the property grid and null by default; its value is passed to the manager as
		/// the index name.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<String> IndexName { get; set; }

		/// <inheritdoc/>
		protected override TechnologicalDefaultSupportedType ObjectDefaultType
		{
			// Declares the technological step as the object type this activity works on.
			get { return TechnologicalDefaultSupportedType.TechnologicalStep; }
		}

		/// <inheritdoc/>
		protected override object Execute(NativeActivityContext context, ObjectAccessor referenceObject, String actionString, String linkName)
		{
			var idxName = IndexName.Get(context);

			// This is a direct cast, so an accessor of another type throws InvalidCastException.
			if (!TechnologicalStepPropertyManager.GetPropertyValue(actionString, (TechnologicalStepAccessor)referenceObject, out var result, linkName, idxName))
			{
				// A false return from the manager is reported as an ArgumentNullException naming
				// actionString.
				throw new ArgumentNullException("actionString");
			}

			return result;
		}

	}
}
