/*
 * Builds and evaluates macro formula trees. Each node returns its value from Calculate(context,
 * analyzer): leaves give a constant, null or the analyzer's current object, and operator nodes
 * evaluate their child blocks. Arithmetic and comparison nodes wrap operand results in
 * DynamicType, reusing a result that already is one, and hand the work to DynamicType's operators.
 * Children are attached after construction, so Check reports whether a tree is complete, and
 * GetOwner falls back to a child's owner when a node has none.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Tables;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Macros.Analyzers
{
    internal abstract class CodeBlock
    {
        /// <summary>
        /// Set only through SetOwner; nodes with children return a child's owner when this is null.
        /// </summary>
        private CodeBlock _owner;

        /// <summary>
        /// Null and CurrentObject are single shared instances, so SetOwner on either changes the
        /// owner seen by every tree that uses it.
        /// </summary>
        public static CodeBlock Null { get; } = new NullCodeBlock();
        public static CodeBlock CurrentObject { get; } = new CurrentObjectCodeBlock();

        public abstract object Calculate(MacroContext context, FormulaAnalyzer analyzer);

        /// <summary>
        /// Leaf nodes have nothing to fill in, so they count as complete.
        /// </summary>
        public virtual bool Check() => true;
        public void SetOwner(CodeBlock owner) => _owner = owner;
        
        public virtual CodeBlock GetOwner() => _owner;

        public override string ToString() => GetType().Name;
    }
    internal sealed class ConstCodeBlock : CodeBlock {
        private readonly object _value;

        /// <summary>
        /// Null is rejected because ToString calls _value.GetType(); a null literal is represented
        /// by NullCodeBlock instead.
        /// </summary>
        public ConstCodeBlock(object value)
        {
            _value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            return _value;
        }

        public override string ToString()
        {
            // For example, the integer 5 prints as '5':Int32.
            return $"'{_value}':{_value.GetType().Name}";
        }
    }
    internal sealed class CurrentObjectCodeBlock : CodeBlock {
        public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            // The value is resolved by the analyzer at evaluation time, not stored in the node.
            return analyzer.CalculateCurrentObject(context);
        }

        public override string ToString()
        {
            return "CurObj";
        }
    }

    /// <summary>
    /// Wraps one non-null block and prints as that block alone.
    /// </summary>
    internal abstract class InnerCodeBlock : CodeBlock {
        public InnerCodeBlock(CodeBlock inner)
        {
            Inner = inner ?? throw new ArgumentNullException(nameof(inner));
        }

        public CodeBlock Inner { get; }

        public override string ToString()
        {
            return Inner.ToString();
        }
    }

    internal sealed class NullCodeBlock : CodeBlock {
        public override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            return null;
        }

        public override string ToString()
        {
            return "null";
        }
    }
    internal sealed class AdditionOperatorCodeBlock : ImmediatelyOperatorCodeBlock
    {
        public override string Operator => "+";

        protected override object Calculate(DynamicType left, DynamicType right)
        {
            return left + right;
        }
    }

    internal sealed class CompareOperatorCodeBlock : ImmediatelyOperatorCodeBlock
    {
        private Op _operator;

        /// <summary>
        /// Only the left operand is given here; Right is assigned afterwards through the inherited
        /// property.
        /// </summary>
        public CompareOperatorCodeBlock(CodeBlock left, Op @operator)
        {
            Left = left;
            _operator = @operator;
        }

        public enum Op
        {
            Equals,
            NotEquals
        }

        public override string Operator
        {
            get
            {
                switch (_operator)
                {
                    case Op.Equals: return "==";
                    case Op.NotEquals: return "!=";
                    default: throw new NotSupportedException(_operator.EnumToString());
                }
            }
        }

        /// <summary>
        /// Equals is always accepted, NotEquals only when the current operator is Equals: Equals
        /// then NotEquals returns true, but a second NotEquals returns false and changes nothing.
        /// </summary>
        public bool SetOperator(Op @operator)
        {
            if (@operator == Op.NotEquals && _operator != Op.Equals)
                return false;
            _operator = @operator;
            return true;
        }

        protected override object Calculate(DynamicType left, DynamicType right)
        {
            switch (_operator)
            {
                // This is the static object.Equals, so after its reference and null checks the
                // result comes from DynamicType's Equals method.
                case Op.Equals: return Equals(left, right);
                case Op.NotEquals: return !Equals(left, right);
                default: throw new NotSupportedException(_operator.EnumToString());
            }
        }
    }

    internal sealed class ConditionalAndOperatorCodeBlock : OperatorCodeBlock
    {
        public override string Operator => "&&";

        /// <summary>
        /// When the left operand converts to false, Right is never calculated and false is
        /// returned.
        /// </summary>
        public sealed override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            object left = Left.Calculate(context, analyzer);
            DynamicType dLeft = left as DynamicType ?? new DynamicType(left);

            if (!(bool)dLeft)
                return false;

            object right = Right.Calculate(context, analyzer);
            DynamicType dRight = right as DynamicType ?? new DynamicType(right);

            return(bool)dRight;
        }
    }

    internal sealed class ConditionalOrOperatorCodeBlock : OperatorCodeBlock
    {
        public override string Operator => "||";

        /// <summary>
        /// When the left operand converts to true, true is returned without calculating Right.
        /// </summary>
        public sealed override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            object left = Left.Calculate(context, analyzer);
            DynamicType dLeft = left as DynamicType ?? new DynamicType(left);

            if ((bool)dLeft)
                return true;

            object right = Right.Calculate(context, analyzer);
            DynamicType dRight = right as DynamicType ?? new DynamicType(right);

            return (bool)dRight;
        }
    }

    internal sealed class DivideOperatorCodeBlock : ImmediatelyOperatorCodeBlock
    {
        public override string Operator => "/";

        protected override object Calculate(DynamicType left, DynamicType right)
        {
            return left / right;
        }
    }

    internal sealed class IfOperatorCodeBlock : CodeBlock {
        /// <summary>
        /// The condition is fixed here; Yes and No are assigned later, and Check stays false until
        /// both are set.
        /// </summary>
        public IfOperatorCodeBlock(CodeBlock condition)
        {
            Condition = condition;
        }

        public CodeBlock Condition { get; }
        public CodeBlock Yes { get; set; }
        public CodeBlock No { get; set; }

        public sealed override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            object c = Condition.Calculate(context, analyzer);
            bool condition;

            // A bool is used as is and any other IConvertible goes through ToBoolean, so the
            // string "True" gives true and the integer 0 gives false; other types raise
            // NotSupportedException.
            if (c is bool)
                condition = (bool)c;
            else if (c is IConvertible conv)
                condition = conv.ToBoolean(null);
            else
                throw new NotSupportedException("Condition " + c.GetType().FullName);

            // Only the chosen branch is calculated.
            if (!condition)
                return No.Calculate(context, analyzer);
            else
                return Yes.Calculate(context, analyzer);
        }

        public override bool Check() => Yes != null && No != null && Condition.Check() && Yes.Check() && No.Check();

        /// <summary>
        /// Without an owner of its own, the node reports the owner of its condition.
        /// </summary>
        public override CodeBlock GetOwner() => base.GetOwner() ?? Condition?.GetOwner();

        /// <summary>
        /// Missing parts print as {?}, so an if holding only a condition x prints as x ? {?} : {?}.
        /// </summary>
        public override string ToString() => (Condition?.ToString() ?? "{?}") + " ? " + (Yes?.ToString() ?? "{?}") + " : " + (No?.ToString() ?? "{?}");
    }

    /// <summary>
    /// Left is calculated before Right and both always run, unlike the &amp;&amp; and || nodes;
    /// derived classes only combine the two DynamicType values.
    /// </summary>
    internal abstract class ImmediatelyOperatorCodeBlock : OperatorCodeBlock
    {
        protected abstract object Calculate(DynamicType left, DynamicType right);

        public sealed override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            object left = Left.Calculate(context, analyzer);
            object right = Right.Calculate(context, analyzer);

            DynamicType dLeft = left as DynamicType ?? new DynamicType(left);
            DynamicType dRight = right as DynamicType ?? new DynamicType(right);

            return Calculate(dLeft, dRight);
        }
    }

    /// <summary>
    /// Negates the inner result after converting it to bool through DynamicType; Inner is settable
    /// and prints as {?} while unset.
    /// </summary>
    internal sealed class InverseCodeBlock : CodeBlock
    {
        public CodeBlock Inner { get; set; }

        public sealed override object Calculate(MacroContext context, FormulaAnalyzer analyzer)
        {
            object inner = Inner.Calculate(context, analyzer);
            DynamicType dInner = inner as DynamicType ?? new DynamicType(inner);

            return !(bool)dInner;
        }

        public override bool Check() => Inner.Check();

        public override CodeBlock GetOwner() => base.GetOwner() ?? Inner?.GetOwner();

        public override string ToString() => "!" + (Inner?.ToString() ?? "{?}");
    }

    internal sealed class MultiplicationOperatorCodeBlock : ImmediatelyOperatorCodeBlock
    {
        public override string Operator => "*";

        protected override object Calculate(DynamicType left, DynamicType right)
        {
            return left * right;
        }
    }

    /// <summary>
    /// Binary node whose Left and Right are assigned after construction; Check requires Right to be
    /// set and both sides to be complete.
    /// </summary>
    internal abstract class OperatorCodeBlock : CodeBlock {
        public abstract string Operator { get; }

        public CodeBlock Left { get; set; }
        public CodeBlock Right { get; set; }

        public override bool Check() => Right != null && Right.Check() && Left.Check();

        /// <summary>
        /// Falls back to the left operand's owner, which in nested operators descends the leftmost
        /// chain until some node has one.
        /// </summary>
        public override CodeBlock GetOwner() => base.GetOwner() ?? Left?.GetOwner();

        /// <summary>
        /// Always parenthesised, for example ('2':Int32 + '3':Int32) for two integer constants.
        /// </summary>
        public override string ToString() => $"({Left?.ToString() ?? "{?}"} {Operator} {Right?.ToString() ?? "{?}"})";
    }
}
