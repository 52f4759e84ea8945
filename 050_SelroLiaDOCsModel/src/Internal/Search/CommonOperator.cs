/*
 * Base for scalar comparisons. Compare brings two non-null operands of different runtime types to
 * a common type and then calls the subclass's DoCompare. Compare is sealed, so every derived
 * operator gets the same conversion. If only one side is IConvertible, that side is converted to
 * the other's type. If both are, the side whose TypeCode is not Object sets the target type, and
 * the opposite direction is tried when that conversion fails. Null operands and operands of the
 * same type reach DoCompare untouched.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Internal.Search
{
    internal abstract class CommonOperator : ComparisonOperator
    {
        public abstract bool DoCompare( object firstOperand, object secondOperand );

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public sealed override bool Compare( object firstOperand, object secondOperand )
        {
            if ( firstOperand != null && secondOperand != null )
            {
                Type firstOperandType = firstOperand.GetType();
                Type secondOperandType = secondOperand.GetType();

                if ( firstOperandType != secondOperandType )
                {
                    var firstConvertible = firstOperand as IConvertible;
                    var secondConvertible = secondOperand as IConvertible;

                    // If neither side is IConvertible, no conversion is tried and DoCompare gets
                    // the originals.
                    if ( firstConvertible == null || secondConvertible == null )
                    {
                        if ( firstConvertible != null )
                            ChangeType( ref firstOperand, secondOperandType );
                        else if ( secondConvertible != null )
                            ChangeType( ref secondOperand, firstOperandType );
                    }
                    else
                    {
                        // For an int first operand and a string second operand, the string is
                        // converted to Int32. If that fails, the int is converted to String
                        // instead.
                        if ( firstConvertible.GetTypeCode() != TypeCode.Object )
                        {
                            if ( !ChangeType( ref secondOperand, firstOperandType ) )
                                ChangeType( ref firstOperand, secondOperandType );
                        }
                        else
                        {
                            if ( !ChangeType( ref firstOperand, secondOperandType ) )
                                ChangeType( ref secondOperand, firstOperandType );
                        }
                    }
                }
            }

            return DoCompare( firstOperand, secondOperand );
        }

        /// <summary>
        /// The operand is also the out target, so it is replaced by whatever TryConvert assigns,
        /// whether or not the conversion succeeds.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        private static bool ChangeType( ref object operand, Type type ) => TypeHelper.TryConvert( operand, type, out operand );
    }
}
