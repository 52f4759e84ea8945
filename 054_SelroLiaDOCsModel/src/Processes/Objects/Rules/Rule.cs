/*
 * Base for process-creation checks. Rule<T> narrows the untyped CheckRule to a specific context
 * type, and rules compare equal by Guid alone.
 */
using System;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public abstract class Rule
	{
		// Общий
		public abstract Guid Guid { get; }
		public abstract String Name { get; }
		public virtual String Comment => String.Empty;
		public virtual Boolean IsWarning => false;
		public abstract CheckRuleResult CheckRule( Object @object );
		
		// equals (Для работы в Where)
		public sealed override Boolean Equals( Object obj )
		{
			Rule right = obj as Rule;
			if( right == null )
				return base.Equals( obj );
			return Equals( right );
		}
		/// <summary>
		/// Hashing and equality both use Guid only, so two instances of one rule class count as a
		/// single rule in sets and LINQ set operations.
		/// </summary>
		public override Int32 GetHashCode() => Guid.GetHashCode();
		protected Boolean Equals( Rule right ) => this.Guid == right.Guid;
	}
	public abstract class Rule<T> : Rule where T : class
	{
		/// <summary>
		/// A context of the wrong type, including null, yields a failure result instead of an
		/// exception.
		/// </summary>
		public sealed override CheckRuleResult CheckRule( object context ) =>
			context is T typedContext
				? CheckRule( typedContext )
				: new FailureRuleResult( new SystemFailureRuleDetail( Resources.Strings.Texts.Rules_Rule_ContextObjectTypeFail ) );
		public abstract CheckRuleResult CheckRule( T context );
	}
}
