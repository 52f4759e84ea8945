namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public class PlannedResourcesWorkLoadParameter: ResourcesWorkLoadParameter
    {
        public PlannedResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        /// <summary>
        ///     Получение значения параметра "Плановые ресурсы" объекта, которому принадлежит данный параметр.
        /// </summary>
        /// <returns>Значение параметра "Плановые ресурсы" объекта, которому принадлежит данный параметр.</returns>
        protected override object GetValue()
        {
            // Passing true selects the planned figure; ActualResourcesWorkLoadParameter passes
            // false for the actual one.
            return GetNonExpendableResourcesNumber(true);
        }
    }
}
