/*
 * Reference holding number elements; it turns each class into the matching element subclass by
 * testing the type flags in a fixed order, and its Factory builds the reference and its class
 * tree.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    public class NumberElementsReference : SpecialReference<NumberElementsReferenceObject>
    {
        public new NumberElementsTypes Classes
        {
            get { return (NumberElementsTypes)base.Classes; }
        }

        /// <summary>
        /// Private, so instances come only from Factory.CreateReference.
        /// </summary>
        private NumberElementsReference(Structure.ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Classes that are not a NumberElementsType yield null. Flags are tested in the order
        /// formula, current date, parameter text, counter, some text, month, year, and the first
        /// true flag decides, so a type with several flags gets the earliest one.
        /// </summary>
        protected override NumberElementsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var numberElementsType = classObject as NumberElementsType;

            if (numberElementsType == null)
            {
                return null;
            }
            if (numberElementsType.IsFormula)
            {
                return new FormulaElementReferenceObject(this);
            }
            if (numberElementsType.IsCurrentDate)
            {
                return new CurrentDateElementReferenceObject(this);
            }
            if (numberElementsType.IsParameterText)
            {
                return new ParameterTextElementReferenceObject(this);
            }
            if (numberElementsType.IsCounter)
            {
                return new CounterElementReferenceObject(this);
            }
            if (numberElementsType.IsSomeText)
            {
                return new TextElementReferenceObject(this);
            }
            if (numberElementsType.IsMonth)
            {
                return new MonthElementReferenceObject(this);
            }
            if (numberElementsType.IsYear)
            {
                return new YearElementReferenceObject(this);
            }
            // Both this branch and the fallback give the base element, which has no special text
            // logic of its own here.
            if (numberElementsType.IsNumberElements)
            {
                return new NumberElementsReferenceObject(this);
            }
            return new NumberElementsReferenceObject(this);
        }

        /// <summary>
        /// Factory with an internal constructor, so only this assembly can create it; it supplies
        /// the reference and its NumberElementsTypes tree for a master parameter group.
        /// </summary>
        public class Factory : SpecialReferenceFactory<NumberElementsReference, NumberElementsTypes>
        {
            internal Factory()
            {
            }

            public override NumberElementsReference CreateReference(Structure.ParameterGroup masterGroup)
            {
                return new NumberElementsReference(masterGroup);
            }

            public override NumberElementsTypes CreateClassTree(Structure.ParameterGroup masterGroup)
            {
                return new NumberElementsTypes(masterGroup);
            }
        }
    }
}
