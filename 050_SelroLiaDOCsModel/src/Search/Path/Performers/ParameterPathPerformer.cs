/*
 * Reads the value of one parameter from the object a path step resolves to. The base class's
 * master selector picks either the object itself or the hierarchy link. The parameter is then
 * looked up by Id in that object's parameter values. The value's type is worked out once in the
 * constructor and reported for both single and collection access. GetValue is not overridden, so
 * it returns the same single value.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ParameterPathPerformer : PathPerformer
    {
        private readonly ParameterInfo _parameterInfo;
        private readonly int _parameterId;
        private readonly (Type, ParameterType) _parameterType;

        public ParameterPathPerformer(PathPerformerSettings settings) : base(settings)
        {
            _parameterInfo = ((ParameterPathPerformerSettings)settings).Parameter;
            _parameterId = _parameterInfo.Id;
            // The real data type and parameter type are cached here, so later type queries do no
            // further work.
            _parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
        }

        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType() => _parameterType;

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType() => _parameterType;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null) =>
            _getMaster(referenceObject, hierarchyLink).ParameterValues.GetParameter(_parameterId)?.Value;
    }
}
