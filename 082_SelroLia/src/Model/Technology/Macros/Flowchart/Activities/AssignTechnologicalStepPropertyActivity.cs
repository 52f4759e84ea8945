/*
 * Flowchart activity that writes one property value onto technological step objects. Execute
 * receives the resolved accessors, the action string and the value. It passes only the
 * TechnologicalStepAccessor items to TechnologicalStepPropertyManager.SetPropertyValue and fails
 * when the manager returns false.
 */
using System;
using System.Activities;
using System.Linq;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Elements;
using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	/// <summary>
	/// Действие, реализующее установку значения свойства объекта ТП для перехода
	/// </summary>
	public sealed class AssignTechnologicalStepPropertyActivity : AssignTechnologicalObjectPropertyActivityBase
	{
		/// <inheritdoc/>
		public AssignTechnologicalStepPropertyActivity()
		{
			// The static Name becomes the caption of every new instance.
			this.DisplayName = Name;
		}

		/// <inheritdoc/>
		protected override TechnologicalDefaultSupportedType ObjectDefaultType
		{
			// Declares the technological step as the object type this activity works on.
			get { return TechnologicalDefaultSupportedType.TechnologicalStep; }
		}

		/// <inheritdoc/>
		protected override void Execute(NativeActivityContext context, ObjectAccessor[] objects, String actionString, Object value)
		{
			// OfType skips accessors of any other type, so a mixed array updates only the steps.
			if (!TechnologicalStepPropertyManager.SetPropertyValue(actionString, objects.OfType<TechnologicalStepAccessor>(), value))
			{
				// A false return from the manager is reported as an ArgumentNullException naming
				// actionString.
				throw new ArgumentNullException("actionString");
			}
		}

		/// <summary>
		/// Имя действия.
		/// </summary>
		public static readonly String Name = "Установить свойство перехода";
	}
}
