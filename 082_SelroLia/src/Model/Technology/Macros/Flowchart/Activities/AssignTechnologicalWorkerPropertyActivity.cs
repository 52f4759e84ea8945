/*
 * Flowchart activity that writes one property value onto worker (Исполнитель) objects. Execute
 * keeps only the TechnologicalWorkerAccessor items from the accessors it receives. It hands them,
 * with the action string and value, to TechnologicalWorkerPropertyManager.SetPropertyValue and
 * throws when that returns false.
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
	/// Действие, реализующее установку значения свойства объекта ТП Исполнитель
	/// </summary>
	public sealed class AssignTechnologicalWorkerPropertyActivity : AssignTechnologicalObjectPropertyActivityBase
	{			
		/// <inheritdoc/>
		public AssignTechnologicalWorkerPropertyActivity()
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
		protected override void Execute(NativeActivityContext context, ObjectAccessor[] objects, String actionString, Object value)
		{
			// OfType drops accessors that are not workers, so only workers among the received
			// objects are changed.
			if (!TechnologicalWorkerPropertyManager.SetPropertyValue(actionString, objects.OfType<TechnologicalWorkerAccessor>(), value))
			{
				// A false return is reported as an ArgumentNullException naming actionString.
				throw new ArgumentNullException("actionString");
			}
		}

		/// <summary>
		/// Имя действия.
		/// </summary>
		public static readonly String Name = "Установить свойство исполнителя";
	}
}
