namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    using Model.Parameters;
    using Model.Structure;

    public class ActualResourcesWorkLoadParameter: ResourcesWorkLoadParameter
    {
        public ActualResourcesWorkLoadParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info)
        {
        }

        /// <summary>
        ///     Получение значения параметра "Фактические ресурсы" объекта, которому принадлежит данный параметр.
        /// </summary>
        /// <returns>Значение параметра "Фактические ресурсы" объекта, которому принадлежит данный параметр.</returns>
        protected override object GetValue()
        {
            // Passing false selects the actual figure; PlannedResourcesWorkLoadParameter passes
            // true for the planned one.
            return GetNonExpendableResourcesNumber(false);
        }
    }
}
