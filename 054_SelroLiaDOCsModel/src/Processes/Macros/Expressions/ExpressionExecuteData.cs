using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Parameters;

namespace SelroLia.DOCs.Model.Processes.Macros.Expressions
{
	/// <summary>
	/// The compiled expression of a variable handler or of a parameter's value: the code is
	/// compiled on the macro provider of the handler's event (of the context's data for a
	/// parameter value) and calculated in the event's context.
	/// </summary>
	internal sealed class ExpressionExecuteData
	{
		private readonly Func<string> _getCode;
		private readonly Func<EventContext, Type> _getProviderType;

		public ExpressionExecuteData(ProcessEventExpressionVariableHandler handler)
		{
			if (handler == null)
				throw new ArgumentNullException(nameof(handler));

			_getCode = () => handler.ExpressionCode;
			// An expression of the parent's variables is written on the business process's
			// provider, which gives them.
			_getProviderType = context => handler.ExpressionVariablesMode == PropertyValueMode.ParentVariables
				? typeof(BusinessProcessMacroProvider)
				: handler.Event.GetDefaultMacroProvider();
		}

		public ExpressionExecuteData(ParameterExpressionValue value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			_getCode = () => value.Formula;
			_getProviderType = context => context?.Data == null
				? typeof(ProcessMacroProvider)
				: ProcessEventExtension.GetDefaultMacroProvider(context.Data.GetType(), true);
		}

		/// <summary>
		/// The expression's value; null for an empty expression.
		/// </summary>
		public object Calculate(EventContext context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			return GetExpression(context)?.Calculate(context);
		}

		public MacroValidationResults Validate(EventContext context)
		{
			return GetExpression(context)?.Validate() ?? MacroValidationResults.Empty;
		}

		private ProcessMacroExpression GetExpression(EventContext context)
		{
			return ProcessMacroExpressionCreator.GetProcessMacroExpression(_getCode(), _getProviderType(context) ?? typeof(ProcessMacroProvider));
		}
	}
}
