/*
 * Short-circuit AND for flowchart search conditions, evaluated in two steps. CompareFirst settles
 * the result when the first operand is false. Otherwise it returns null to ask for the second
 * operand, and CompareSecond returns that operand unchanged.
 */
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;

public class AndAlsoOperator : LogicalActivityOperator
{
   //===================================================================================

   public AndAlsoOperator() : base()
   {

   }

   //===================================================================================

   public override bool? CompareFirst(bool firstOperand)
   {
      // Example: false gives false and the second operand is skipped; true gives null.
      if (!firstOperand)
         return false;
      else
         return null;
   }

   public override bool CompareSecond(bool secondOperand)
   {
      return secondOperand;
   }

   //===================================================================================

   public override LogicalActivityOperatorType LogicalType => LogicalActivityOperatorType.AndAlso;

   public override string ToString()
   {
      return Strings.AndText;
   }

   //===================================================================================
}
