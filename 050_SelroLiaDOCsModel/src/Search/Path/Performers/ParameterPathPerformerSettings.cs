/*
 * Settings for a path that ends on a parameter reached without following any link. ToString gives
 * text such as "Parameter:42", made from the parameter's Id.
 */
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ParameterPathPerformerSettings : PathPerformerSettings
    {
        public ParameterPathPerformerSettings(bool fromHierarchy, ParameterInfo parameter) : base(fromHierarchy) => Parameter = parameter;

        public ParameterInfo Parameter { get; }

        public override PathPerformerType Type => PathPerformerType.Parameter;

        public override string ToString() => $"{nameof(Parameter)}:{Parameter.Id}";
    }
}
