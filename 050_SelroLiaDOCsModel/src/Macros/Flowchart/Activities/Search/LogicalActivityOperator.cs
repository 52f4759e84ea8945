/*
 * Base for the two logical operators, AndAlso and OrElse, that join flowchart search conditions;
 * both are exposed as shared single instances. It extends ComparisonOperator as a Custom type, but
 * the two-operand Compare and ServerOperationType both throw NotSupportedException. Evaluation
 * goes through CompareFirst, where a null result means the second operand is needed, and then
 * through CompareSecond.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;

public abstract class LogicalActivityOperator : ComparisonOperator
{
   //===================================================================================

   public static readonly LogicalActivityOperator AndAlso = new AndAlsoOperator();
   public static readonly LogicalActivityOperator OrElse = new OrElseOperator();

   //===================================================================================

   protected LogicalActivityOperator() : base()
   {
      
   }

   //===================================================================================

   public override ComparisonOperatorType Type => ComparisonOperatorType.Custom;

   public abstract LogicalActivityOperatorType LogicalType { get; }

   //===================================================================================

   public abstract bool? CompareFirst(bool firstOperand);

   public abstract bool CompareSecond(bool secondOperand);

   public override bool Compare(object firstOperand, object secondOperand)
   {
      throw new NotSupportedException();
   }

   //===================================================================================

   public static List<LogicalActivityOperator> GetAllLogicalOperators() => new List<LogicalActivityOperator>
   {
      AndAlso,
      OrElse
   };

   /// <summary>
   /// Maps the enum to the shared instances. Any other value returns null, so callers must handle a
   /// missing operator.
   /// </summary>
   public static LogicalActivityOperator GetLogicalOperator(LogicalActivityOperatorType type)
   {
      switch (type)
      {
         case LogicalActivityOperatorType.AndAlso:
            return AndAlso;

         case LogicalActivityOperatorType.OrElse:
            return OrElse;

         default:
            return null;
      }
   }

   //===================================================================================

   internal override OperationType ServerOperationType => throw new NotSupportedException();
}
