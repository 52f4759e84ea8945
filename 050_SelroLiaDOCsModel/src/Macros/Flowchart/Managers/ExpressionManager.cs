using System;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.ExpressionParser;
using Microsoft.VisualBasic.Activities;
using Microsoft.VisualBasic.Activities.XamlIntegration;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Managers
{
	/// <summary>
	/// —одержит методы дл€ работы с выражени€ми.
	/// </summary>
	public static class ExpressionManager
	{
		/// <summary>
		/// ѕровер€ет, нужно ли обновить тип аргумента.
		/// </summary>
		/// <param name="value">аргумент (<see cref="ArgumentValue{T}.Expression"/> тождественен <see cref="RuntimeArgument.Expression"/>, поэтому можно использоать <see cref="RuntimeArgument"/>).</param>
		/// <param name="argumentType">определЄнный тип выражени€ (или <see langword="null"/> при общей ошибке или при статическом выражении (<see cref="Literal{T}"/>)).</param>
		/// <returns><see langword="true"/> при необходимости обновлени€, <see langword="false"/> при отсутствии необходимости обновлени€ или при его невозможности.</returns>
		public static bool TryNeedUpdateArgumentType(Argument value, out Type argumentType)
		{
			argumentType = null;

			// Null-conditional access means a null argument and an argument with no expression
			// both return false with argumentType null.
			var expression = value?.Expression;
			if (expression is null)
				return false;

			var valueType = expression.GetType();
			// Literals carry a fixed value with no expression to recompile;
			// GetGenericTypeDefinition assumes a generic expression type and throws otherwise.
			if (valueType.GetGenericTypeDefinition() == typeof(Literal<>))
				return false;

			// The first generic argument is the type the expression currently produces, for
			// example Int32 for VisualBasicValue<Int32>.
			var genericType = valueType.GetGenericArguments()[0]; // текущий тип
			try
			{
				// Any failure while recompiling is swallowed below, so a broken expression reports
				// no update instead of throwing.
				VisualBasicDesignerHelper.RecompileVisualBasicValue(expression, out argumentType, out var sourceErrors, out var settings); // определЄнный тип

				// An update is proposed only when the text compiles cleanly and its inferred type
				// cannot be used as the current one.
				if (sourceErrors is null && !TypesHelper.AreTypesCompatible(argumentType, genericType))
					return true;
			}
			catch
			{
			}

			return false;
		}

		/// <summary>
		/// ¬озвращает <see cref="Argument"/> по заданному типу, выражению и направлению.
		/// </summary>
		/// <param name="expressionType">тип выражени€.</param>
		/// <param name="expressionText">текст выражени€.</param>
		/// <param name="direction">направление.</param>
		/// <returns>аргумент.</returns>
		/// <exception cref="NotSupportedException">˜то-то не так с направлением.</exception>
		public static Argument CreateArgument( Type expressionType, string expressionText, ArgumentDirection direction )
		{
			Type argumentType;
			switch ( direction )
			{
				case ArgumentDirection.In:
					argumentType = typeof( InArgument<> );
					break;

				case ArgumentDirection.InOut:
					argumentType = typeof( InOutArgument<> );
					break;

				case ArgumentDirection.Out:
					argumentType = typeof( OutArgument<> );
					break;

				default:
					throw new NotSupportedException();
			}

			// The argument and its expression are built with the same expressionType, so the
			// argument's generic type matches its expression's result type.
			var argument = (Argument)Activator.CreateInstance( argumentType.MakeGenericType( expressionType ) );
			var expression = CreateExpression( expressionType, expressionText, direction );
			argument.Expression = expression;

			return argument;
		}

		/// <summary>
		/// ¬озвращает <see cref="Argument"/> по заданному прототипу и типу.
		/// </summary>
		/// <param name="prototypeArgument">прототипный аргумент.</param>
		/// <param name="newExpressionType">тип выражени€.</param>
		/// <returns>аргумент.</returns>
		public static Argument CreateArgument( Argument prototypeArgument, Type newExpressionType )
		{
			// Only the text is carried over, so the new argument is recompiled from source under
			// the new type and keeps the prototype's direction.
			var expressionText = GetExpressionText( prototypeArgument.Expression );
			var argument = CreateArgument( newExpressionType, expressionText, prototypeArgument.Direction );

			return argument;
		}

		/// <summary>
		/// ¬озвращает <see cref="ActivityWithResult"/> по типу, выражению и направлению.
		/// </summary>
		/// <param name="expressionType">тип выражени€.</param>
		/// <param name="expressionText">текст выражени€.</param>
		/// <param name="direction">направление.</param>
		/// <returns><see cref="ActivityWithResult"/>.</returns>
		public static ActivityWithResult CreateExpression( Type expressionType, string expressionText, ArgumentDirection direction )
		{
			// Out and InOut arguments need a VisualBasicReference, which the workflow can assign to;
			// In gets a VisualBasicValue.
			return (ActivityWithResult)Activator.CreateInstance(
				( direction != ArgumentDirection.In ? typeof( VisualBasicReference<> ) : typeof( VisualBasicValue<> ) ).MakeGenericType( expressionType ),
				expressionText );
		}

		/// <summary>
		/// ¬озвращает текст выражени€ по типу выражени€ <see cref="ActivityWithResult"/>.
		/// </summary>
		/// <param name="activity">тип выражени€.</param>
		/// <returns>текст выражени€.</returns>
		public static string GetExpressionText( ActivityWithResult activity )
		{
			try
			{
				// Late binding reads ExpressionText from any expression type exposing it; types
				// without it, such as Literal, yield an empty string.
				return ( (dynamic)activity ).ExpressionText;
			}
			catch ( Microsoft.CSharp.RuntimeBinder.RuntimeBinderException )
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// ¬озвращает текст выражени€ по типу <see cref="Argument"/>.
		/// </summary>
		/// <param name="argument">аргумент.</param>
		/// <returns>текст выражени€.</returns>
		public static string GetExpressionText( Argument argument ) => GetExpressionText( argument.Expression );

		/// <summary>
		/// ¬озвращает тип выражени€ по типу <see cref="Argument"/>.
		/// </summary>
		/// <param name="argument">аргумент.</param>
		/// <returns>тип выражени€.</returns>
		public static Type GetValueType( Argument argument ) => argument.Expression.GetType().GetGenericArguments()[0];
	}
}
