/*
 * Activity that creates a parameter inside a technological step. It returns whatever the step's
 * CreateParameter call returns. The Object and PrototypeObject arguments come from
 * CreateChildrenObjectInTechnologicalObjectActivityBase. Execute resolves both of them through the
 * context and passes the prototype accessor to the step.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Search;

using SelroLia.Model.Technology.Macros.Flowchart.Activities.Base;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	/// <summary>
	/// Действие, реализующее создание параметра в переходе.
	/// </summary>
	public sealed class CreateParameterInTechnologicalStepActivity : CreateChildrenObjectInTechnologicalObjectActivityBase
	{
		#region short data
			/// <summary>
			/// Имя действия.
			/// </summary>
			public static readonly String Name = "Создать параметр в переходе";
		#endregion

		/// <inheritdoc/>
		public CreateParameterInTechnologicalStepActivity()
		{
			// The static Name becomes the caption of every new instance.
			DisplayName = Name;
		}

		/// <inheritdoc/>
		protected override TechnologicalDefaultSupportedType ObjectDefaultType
		{
			// Declares the technological step as the object type this activity works on.
			get { return TechnologicalDefaultSupportedType.TechnologicalStep; }
		}

		/// <inheritdoc/>
		protected override object Execute(CodeActivityContext context)
		{
			// This is a direct cast, so an accessor of another type throws InvalidCastException
			// instead of yielding null.
			var technologicalObject = (TechnologicalStepAccessor)context.GetObjectAccessorValue(Object, true);
			// The prototype is read as a general object accessor, not cast to a specific type.
			var prototype = context.GetObjectAccessorValue(PrototypeObject, false);

			return technologicalObject.CreateParameter(prototype);
		}
	}
}
