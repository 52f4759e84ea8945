using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
	public class ResidualResourcesWorkLoadParameter: ResourcesWorkLoadParameter
	{
		public ResidualResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
		{
		}

		/// <summary>
		///     Получение значения параметра "Остаточны ресурсы" объекта, которому принадлежит данный параметр.
		/// </summary>
		/// <returns>Значение параметра "Остаточны ресурсы" объекта, которому принадлежит данный параметр.</returns>
		protected override object GetValue()
		{
			ProjectElement element = GetProjectElement();
			// Stored planned minus stored actual summary values. The result is negative when
			// actual exceeds planned; no clamping is applied.
			return element.SummaryPlannedResourcesWorkLoad.LocalValue - element.SummaryActualResourcesWorkLoad.LocalValue;
		}
    }
}
