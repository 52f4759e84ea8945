/*
 * A workflow activity that creates a processing mode in the technological step held by the Object
 * variable and returns what the step's CreateProcessingMode gives back. At design time,
 * CacheMetadata checks that Object refers to a technological step variable and, when
 * ProcessingMode is a literal, looks the text up in a reference and reports a validation error if
 * the found object's class does not inherit a fixed class. At run time, Execute rejects blank mode
 * text, resolves it through the same lookup and passes either the resolved object's string form or
 * the raw text to the step. GetProcessingModeObject is the lookup shared by both phases.
 */
using System;
using System.Activities;
using System.Activities.Expressions;
using System.ComponentModel;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.Flowchart.Interfaces;
using SelroLia.DOCs.Model.Classes;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	/// <summary>
	/// Действие, реализующее создание режима в переходе.
	/// </summary>
	public sealed class CreateProcessingModeInTechnologicalStepActivity : CodeActivity<Object>, IProcessingModeActivity
	{
		#region short data
			/// <summary>
			/// Имя действия.
			/// </summary>			
			public static readonly string Name = "Создать режим в переходе";
		#endregion

		#region properties
			[Browsable(false)]
			[DefaultValue(null)]
			[VariableExpression]
			public InArgument<String> Object { get; set; }
						
			[Browsable(false)]
			[DefaultValue(null)]
			public InArgument<String> ProcessingMode { get; set; }
		#endregion
		/// <inheritdoc/>
		public CreateProcessingModeInTechnologicalStepActivity()
		{
			DisplayName = Name;	
			Constraints.AddProcessingMode(this);
		}

		/// <inheritdoc/>
		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, TechnologicalDefaultSupportedType.TechnologicalStep);

			var argument = ProcessingMode;

			if ((argument != null) && (argument.Expression != null))
			{
				// A non-literal expression yields null here and is left for the run-time check.
				var inArgument = argument.Expression as Literal<string>;

				if (inArgument != null && inArgument.Value != null)
				{
					var processingMode = inArgument.Value;
					// Passes false for throwOnError, whereas Execute passes true.
					var processingModeObject = GetProcessingModeObject(ServerGateway.Connection, processingMode, false);

					if (processingModeObject != null)
					{
						var processingModeClass = processingModeObject.Reference.Classes.Find(new Guid("6840b08d-9fdd-439d-91ed-911435b4d573"));

						// An error is added only when the base class is found; if it is missing,
						// the literal passes validation.
						if ((processingModeClass != null) && !processingModeObject.Class.IsInherit(processingModeClass))
						{
							metadata.AddValidationError(String.Format("Аргумент \"Режим\": " + Messages.BadBaseFileTypeError, processingModeClass.Name));
						}
					}
				}
			}

			base.CacheMetadata(metadata);
		}

		/// <inheritdoc/>
		protected override Object Execute(CodeActivityContext context)
		{			
			var technologicalStep = (TechnologicalStepAccessor)context.GetObjectAccessorValue(Object, true);
			var processingMode = ProcessingMode.Get(context);

			// Defaults to the raw text, so a mode that the lookup cannot resolve is still passed
			// to the step as typed.
			var link = processingMode;

			// Whitespace-only text such as "  " is rejected the same way as null or empty text.
			if (String.IsNullOrWhiteSpace(processingMode))
			{
				throw new ArgumentNullException(nameof(ProcessingMode), String.Format(Messages.NotSpecifiedArgumentError, nameof(ProcessingMode)));
			}

			var processingModeObject = GetProcessingModeObject(context.GetConnection(), processingMode, true);

			if (processingModeObject != null)
			{
				// A resolved object replaces the raw text with its own string form.
				link = processingModeObject.ToString();
			}			

			return technologicalStep.CreateProcessingMode(link);
		}
	
		private static ReferenceObject GetProcessingModeObject(ServerConnection connection, String processingMode, bool throwOnError = true)
		{
			ReferenceObject processingModeObject = null;
			// If no reference is returned, parsing is skipped and the method returns null.
			var processingModeReference = ReferenceHelper.Create(connection, new Guid("e8c275b0-c9cb-43e1-a99d-46a1f8b30672"), false, throwOnError);

			if (processingModeReference != null)
			{
				// The parse result flag is ignored, so the method relies on the out value to tell
				// success from failure.
				ExpressionHelper.TryParseReferenceObject(processingModeReference, processingMode, out processingModeObject);
			}

			return processingModeObject;
		}
	}
}
