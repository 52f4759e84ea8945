/*
 * A workflow activity, hidden from the toolbox, that copies an untyped input value into an untyped
 * output argument. Because In and To are non-generic, CacheMetadata builds and binds both runtime
 * arguments by hand, taking their types from the bound arguments or falling back to object.
 * Validation reports a missing argument or incompatible types, and Execute performs a plain copy
 * without conversion.
 */
using System;
using System.Activities;

using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	/// <summary>
	/// Присваивает переменной значение и передает его дальше на выход
	/// </summary>
	[ActivityItem("FCA80C6B-17FF-49CF-B129-C7186940BCF7", isVisible: false, Group = ToolboxGroup.Common, NameRes = nameof(Texts.AssignText), DescriptionRes = nameof(Texts.AssignDescriptionText), IconFileName = "MAssign.ico", IconSize = IconSize.Size32)]
	public sealed class AssignActivity : CodeActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.AssignText;

		public AssignActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Переменная, которой присваивается значение
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public OutArgument To { get; set; }

		/// <summary>
		/// Значение, которое присваивается переменной
		/// </summary>
        [System.ComponentModel.DefaultValue(null)]
		public InArgument Value { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			if (To == null)
			{
				// A missing argument becomes a validation error rather than an exception, and the
				// method continues so that both missing arguments can be reported together.
				metadata.AddValidationArgumentError(Texts.Variable);
			}

			if (Value == null)
			{
				metadata.AddValidationArgumentError(Texts.ValueText);
			}

			// Falling back to object lets a RuntimeArgument still be created and bound when Value
			// is absent.
			var valueType = (Value == null) ? typeof(object) : Value.ArgumentType;
			// The runtime argument is not marked required; the validation errors above enforce its
			// presence instead.
			var valueArgument = new RuntimeArgument("Value", valueType, ArgumentDirection.In, false);
			metadata.Bind(Value, valueArgument);

			var arguments = new System.Collections.ObjectModel.Collection<RuntimeArgument> { valueArgument };

			var toType = (To == null) ? typeof(object) : To.ArgumentType;
			var toArgument = new RuntimeArgument("To", toType, ArgumentDirection.Out, false);
			metadata.Bind(To, toArgument);

			arguments.Add(toArgument);
			// Only these two runtime arguments, Value and To, are registered for the activity.
			metadata.SetArgumentsCollection(arguments);

			// Types are compared only when both arguments exist. A mismatch reports
			// CannotConvertType with the full names of both types.
			if ((Value != null) && (To != null) && !TypesHelper.AreTypesCompatible(valueType, toType))
			{
				metadata.AddValidationError(string.Format(Messages.CannotConvertType, valueType.FullName, toType.FullName));
			}
		}

		protected override void Execute(CodeActivityContext context)
		{
			try
			{
				var value = Value.Get(context);
				// The value is passed as is, so type safety rests on the validation-time
				// compatibility check.
				To.Set(context, value);
			}
			catch (Exception e)
			{
				throw new ActivityException(this, e);
			}
		}
	}
}
