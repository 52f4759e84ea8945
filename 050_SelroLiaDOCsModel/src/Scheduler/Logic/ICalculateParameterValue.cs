/*
 * Untyped form that computes a value from calculation info for one calendar appointment.
 */
using SelroLia.DOCs.Model.Scheduler.Entities;
using SelroLia.DOCs.Model.Scheduler.Xml;

namespace SelroLia.DOCs.Model.Scheduler.Logic
{
    public interface ICalculateParameterValue
    {
        object Calculate(CalculationInfo parameter, ICalendarAppointment categorySetting);
    }
}
