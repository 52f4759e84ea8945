/*
 * Formula element that evaluates FormulaText with a FormulaMacro in a context built on the given
 * reference object and returns the result's ToString text; a null result throws
 * NullReferenceException.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    public class FormulaElementReferenceObject : NumberElementsReferenceObject
    {
        protected override string GetTextValueInternal(ReferenceObject referenceObject)
        {
            var сalculationContext = new MacroContext(referenceObject);
            
            var formula = this[FieldKeys.FormulaText].GetString();

            // The macro is disposed after each evaluation, so every call compiles and runs the
            // formula anew.
            using (var сcalculationMacro = new FormulaMacro(formula))
            {
                сcalculationMacro.UseCurrentDomain = true; 
                object calculationResult = сcalculationMacro.Calculate(сalculationContext);

                return calculationResult.ToString();
            }
        }

        /// <summary>
        /// The test value evaluates the formula with the element itself as the context object.
        /// </summary>
        public override string GetTestValue(string parameter)
        {
            return GetTextValue(this);
        }

        internal FormulaElementReferenceObject(NumberElementsReference reference) : base(reference)
        {
        }

        public StringParameter FormulaText
        {
            get { return (StringParameter)this[FieldKeys.FormulaText]; }
        }
    }
}
