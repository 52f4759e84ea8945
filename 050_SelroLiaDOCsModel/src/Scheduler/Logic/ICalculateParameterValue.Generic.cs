/*
 * Contract for computing a typed value from a CalculationInfo.
 */
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
    /// <summary>
    /// Covariant T lets an ICalculateParameterValue&lt;string&gt; serve as
    /// ICalculateParameterValue&lt;object&gt;.
    /// </summary>
    public interface ICalculateParameterValue<out T>
    {
        T Calculate(CalculationInfo parameter);
    }
}
