/*
 * Term is the abstract leaf of a search term group: a parameter, a comparison operator and a
 * value, with subclasses providing the value storage (GetValue, SetValue) and the matching
 * (MatchCore). The Value setter checks the operator before storing. GetValueForSearch and
 * CalculateFormulaValueAsync resolve formulas through the owner's filter, and Match converts the
 * candidate object through that filter before MatchCore. IsValid requires both parameter and
 * operator. XML reading and writing carry the operator type, plus the operator's class name for
 * custom operators, and ToString renders a readable form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
	public abstract partial class Term : TermGroupItem
	{
        /// <summary>
        /// A null value means the parameter is not set, which makes the default ValidateParameter
        /// fail.
        /// </summary>
        public abstract string ParameterName { get; }

        private ComparisonOperator _operator;
        /// <summary>
        /// Starts as true; the CaseInsensitive getter resets it to null or true on each read,
        /// depending on whether the option is available.
        /// </summary>
        private bool? _caseInsensitive = true;

        protected Term()
        {
        }

        protected Term(LogicalOperator logicalOperator) : base(logicalOperator)
        {
        }

        protected Term(TermGroup owner) : base(owner)
        {
        }

        protected Term(TermGroup owner, LogicalOperator logicalOperator) : base(owner, logicalOperator, TermGroupItemType.Default)
        {
        }

        /// <summary>
        /// The operator field is copied before CaseInsensitive, so the setter's availability check
        /// sees the copied operator. The same operator instance is shared with the source.
        /// </summary>
        protected Term(Term source, TermGroup owner) : base(source, owner)
        {
            _operator = source._operator;
            AllQuantifier = source.AllQuantifier;
            CaseInsensitive = source.CaseInsensitive;
        }

		public override void Dispose()
		{
            // Goes through Value, and so through the subclass's GetValue, to dispose a disposable
            // value.
            if ( Value is IDisposable value )
            {
                value.Dispose();
            }

            GC.SuppressFinalize( this );
		}

        /// <summary>
        /// ToString shows "[?]" when this is null.
        /// </summary>
        protected virtual string ParameterDescription => ParameterName;

        public virtual ComparisonOperator Operator
        {
            get => _operator;
            set => _operator = value;
        }

        public bool AllQuantifier { get; set; }

        public bool? CaseInsensitive
        {
            get
            {
                // Reading can change the stored state. If the operator changes to
                // ContainsSubstring on a string parameter, the value becomes null, and switching
                // back yields true, not an earlier false.
                if ( !IsCaseInsensitiveAvailable() )
                {
                    _caseInsensitive = null;
                }
                else
                {
                    _caseInsensitive ??= true;
                }

                return _caseInsensitive;
            }
            set
            {
                // Null is always accepted, so the option can be cleared even where it is not
                // offered.
                if ( !IsCaseInsensitiveAvailable() && value != null )
                {
                    throw new InvalidOperationException( Strings.Messages.ErrorCaseInsensitiveNotSupported );
                }

                _caseInsensitive = value;
            }
        }

        public object Value
        {
            get => GetValue();
            set
            {
                // A null value is always accepted. A non-null value needs an operator that takes a
                // second operand.
                if ( Operator == null && value != null )
                {
                    throw new InvalidOperationException();
                }

                if ( Operator != null && value != null && !Operator.SupportsSecondOperand )
                {
                    throw new InvalidOperationException();
                }

                SetValue( value );
            }
        }

        public virtual bool SkipUsingServerTermValue => false;

        internal virtual object GetValueForSearch( MacroContext context )
        {
            object value = Value;

            // Without an owner filter, the value is returned as it is, including an uncalculated
            // formula or a variable.
            if ( Owner?.Filter != null )
            {
                if ( value is FormulaMacro formula )
                {
                    // A formula value the filter can already supply is returned without
                    // calculating.
                    if ( Owner.Filter.TryGetTermFormulaValue( this, out value ) )
                    {
                        return value;
                    }

                    // When no context is given, one is built on the filter's master group.
                    context ??= new MacroContext( Owner.Filter.MasterGroup );

                    var formulaFilter = context.Filter;

                    // The context's filter is swapped to the owner filter only for the calculation
                    // and is restored in finally, so a caller's context is not left changed even
                    // if Calculate throws.
                    try
                    {
                        context.Filter = Owner.Filter;
                        value = formula.Calculate( context );
                    }
                    finally
                    {
                        context.Filter = formulaFilter;
                    }
                }
                else if ( value is Configuration.Variables.Variable variable )
                {
                    value = variable.Value;
                }
            }

            return value;
        }

        internal async ValueTask<object> CalculateFormulaValueAsync( MacroContext context, CancellationToken token = default )
        {
            // Unlike GetValueForSearch, this always calculates, with no lookup through
            // TryGetTermFormulaValue, and it needs a formula value.
            if ( !( Value is FormulaMacro formula ) )
            {
                throw new InvalidOperationException();
            }

            context ??= new MacroContext( Owner.Filter.MasterGroup );

            var formulaFilter = context.Filter;

            try
            {
                context.Filter = Owner.Filter;
                return await formula.CalculateAsync( context, token ).ConfigureAwait( false );
            }
            finally
            {
                context.Filter = formulaFilter;
            }
        }

        public sealed override Term AsTerm => this;

        public virtual void Clear()
        {
            // Only the operator is reset; the stored value is left in place.
            Operator = null;
        }

		public override string ToString()
		{
			// Renders a form like NOT(Name op '1, 2.5') /CS, with the negation text from
			// resources. Floating-point values use the invariant culture, so 2.5 never prints with
			// a comma. A null operator prints "?" and no value.
			bool neg = Not;

            var builder = new StringBuilder();

            if ( neg )
                builder.Append( Strings.Texts.NotText + "(" );

            builder.Append( ParameterDescription ?? "[?]" ).Append( ' ' ).Append( Operator == null ? "?" : Operator.ToString() );

            if ( Operator != null && Operator.SupportsSecondOperand )
            {
                builder.Append( ' ' );

                if ( Value == null )
                    builder.Append( "NULL" );
                else if ( Value is ReferencePath )
                    builder.Append( Value.ToString() );
                else
                {
                    builder.Append( '\'' );

                    // Only list-requiring operators split an enumerable value into items; a string
                    // is never split. Null items print as the resource's empty-value text.
                    if ( Operator.RequireValueList && Value is IEnumerable enumerable && ! ( Value is string ) )
                    {
                        bool needSeparator = false;

                        foreach ( var value in enumerable )
                        {
                            if ( needSeparator )
                                builder.Append( ", " );

                            if ( value == null )
                                builder.Append( Strings.Messages.EmptyValue );
                            else
                            {
                                bool isDouble = value is float || value is double || value is decimal;

                                if ( isDouble )
                                    builder.Append( Convert.ToString( value, CultureInfo.InvariantCulture ) );
                                else
                                    builder.Append( value.ToString() );
                            }

                            needSeparator = true;
                        }
                    }
                    else
                    {
                        bool isDouble = Value is float || Value is double || Value is decimal;

                        if ( isDouble )
                            builder.Append( Convert.ToString( Value, CultureInfo.InvariantCulture ) );
                        else
                            builder.Append( Value.ToString() );
                    }

                    builder.Append( '\'' );
                }
            }

            if ( neg )
                builder.Append( ')' );

            // " /CS" marks a term that is explicitly case-sensitive; a null CaseInsensitive adds
            // nothing.
            if ( CaseInsensitive.HasValue && !CaseInsensitive.Value )
            {
                builder.Append( " /CS" );
            }

            return builder.ToString();
		}

        public sealed override bool Match( object obj, MacroContext formulaContext = null )
        {
            var filter = Owner?.Filter;

            if ( filter != null )
            {
                // The filter maps the candidate object into what this term compares before
                // MatchCore sees it.
                obj = filter.Convert( obj, this );
            }

            return MatchCore( obj, formulaContext );
        }

        protected override bool IsValid( MacroContext formulaContext, bool throwOnError )
        {
            // The parameter is checked before the operator, so a term missing both reports
            // ParameterIsNotSet.
            if ( !ValidateParameter() )
            {
                if ( !throwOnError )
                {
                    return false;
                }

                throw new TermGroupItemNotValidException( Strings.Messages.ParameterIsNotSet, this );
            }

            if ( Operator == null )
            {
                if ( !throwOnError )
                {
                    return false;
                }

                throw new TermGroupItemNotValidException( Strings.Messages.OperatorIsNotSet, this );
            }

            return base.IsValid( formulaContext, throwOnError );
		}

        protected virtual bool ValidateParameter()
        {
            return ParameterName != null;
        }

        protected override void ReadXml( XmlReader reader )
        {
            base.ReadXml( reader );

            string operatorAttribute = reader.GetAttribute( "Operator" );

            // A missing or unparsable Operator attribute leaves Operator unchanged.
            if ( !string.IsNullOrEmpty( operatorAttribute ) && Enum.TryParse( operatorAttribute, out ComparisonOperatorType operatorType ) )
            {
                if ( operatorType == ComparisonOperatorType.Custom )
                {
                    operatorAttribute = reader.GetAttribute( "OperatorType" );

                    if ( !string.IsNullOrEmpty( operatorAttribute ) )
                    {
                        // The custom operator class is loaded by the name that WriteXml stores. A
                        // type that is not found, or is not a ComparisonOperator, leaves Operator
                        // unchanged. Activator.CreateInstance needs a public parameterless
                        // constructor.
                        var customOperatorType = Type.GetType( operatorAttribute, false );

                        if ( customOperatorType != null && typeof( ComparisonOperator ).IsAssignableFrom( customOperatorType ) )
                        {
                            Operator = ( ComparisonOperator ) Activator.CreateInstance( customOperatorType );
                        }
                    }
                }
                else
                {
                    Operator = ComparisonOperator.GetOperator( operatorType );
                }
            }
        }

        protected override void WriteXml( XmlWriter writer )
        {
            base.WriteXml( writer );

            // A null operator writes no attributes, so reading the XML back leaves Operator unset.
            if ( Operator != null )
            {
                writer.WriteAttributeString( "Operator", Operator.Type.ToString() );

                if ( Operator.Type == ComparisonOperatorType.Custom )
                {
                    writer.WriteAttributeString( "OperatorType", Operator.GetType().AssemblyQualifiedName );
                }
            }
        }

        /// <summary>
        /// Internal entry points to the protected ReadXml and WriteXml.
        /// </summary>
        internal void Read( XmlReader reader )
        {
            ReadXml( reader );
        }

        internal void Write( XmlWriter writer )
        {
            WriteXml( writer );
        }

        /// <summary>
        /// Subclasses implement matching and value storage; Value and Match both go through these.
        /// </summary>
        protected abstract bool MatchCore( object obj, MacroContext formulaContext = null );
        protected abstract object GetValue();
        protected abstract void SetValue( object value );
    }
}
