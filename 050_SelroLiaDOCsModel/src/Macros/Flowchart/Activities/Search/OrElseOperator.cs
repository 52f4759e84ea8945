/*
 * Short-circuit OR for flowchart search conditions. CompareFirst returns true at once when the
 * first operand is true. Otherwise it returns null, meaning the second operand must be evaluated,
 * and CompareSecond returns that operand as the result.
 */
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.Search;

public class OrElseOperator : LogicalActivityOperator
{
   //===================================================================================

   public OrElseOperator() : base()
   {

   }

   //===================================================================================

   public override bool? CompareFirst(bool firstOperand)
   {
      // Example: a false first operand gives null, and a false second operand then makes the whole
      // result false.
      if (!firstOperand)
         return null;
      else
         return true;
   }

   public override bool CompareSecond(bool secondOperand)
   {
      return secondOperand;
   }

   //===================================================================================

   public override LogicalActivityOperatorType LogicalType => LogicalActivityOperatorType.OrElse;

   public override string ToString()
   {
      return Strings.OrText;
   }

   //===================================================================================
}
