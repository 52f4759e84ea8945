/*
 * Activity that reads one property of a worker (Исполнитель) in a flowchart macro. Execute casts
 * the received accessor to TechnologicalWorkerAccessor and asks
 * TechnologicalWorkerPropertyManager.GetPropertyValue for the value named by the action string and
 * link name. A false return becomes an exception. Unlike the step variant, this activity has no
 * index name argument.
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
	/// Действие, реализующее получение значения свойства объекта ТП для Исполнителя
	/// </summary>
	public sealed class TechnologicalWorkerPropertyActivity : TechnologicalObjectPropertyActivityBase
	{
		/// <summary>
		/// Имя действия.
		/// </summary>
		public static readonly String Name = "Получить свойство исполнителя";

		/// <inheritdoc/>
		public TechnologicalWorkerPropertyActivity()
		{
			// The static Name becomes the caption of every new instance.
			this.DisplayName = Name;
		}	

		/// <inheritdoc/>
		protected override TechnologicalDefaultSupportedType ObjectDefaultType
		{
			// Declares the worker as the object type this activity works on.
			get { return TechnologicalDefaultSupportedType.TechnologicalWorker; }
		}

		/// <inheritdoc/>
		protected override object Execute(NativeActivityContext context, ObjectAccessor referenceObject, String actionString, String linkName)
		{
			// This is a direct cast, so an accessor of another type throws InvalidCastException.
			if (!TechnologicalWorkerPropertyManager.GetPropertyValue(actionString, (TechnologicalWorkerAccessor)referenceObject, out var result, linkName))
			{
				// A false return from the manager is reported as an ArgumentNullException naming
				// actionString.
				throw new ArgumentNullException("actionString");
			}

			return result;
		}
	}
}
