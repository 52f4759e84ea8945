/*
 * Base for the summary resource workload parameters. Value always recomputes through GetValue,
 * while LocalValue reads and writes the base class's Value, and SaveLocalValue stores straight
 * into _value.
 */
namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public abstract class SummaryResourcesWorkLoadParameter : ProjectSummaryParameter
    {
        public SummaryResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
        }

        public override double Value => ((double) GetValue());

        public double LocalValue
        {
            get => base.Value;
            set => base.Value = value;
        }

        internal void SaveLocalValue(double value)
        {
            _value = value;
        }
    }
}
