/*
 * Supplies a double parameter whose value is read live from GetDseMass when the owner object's
 * class inherits SingularTechnologyProcess. For any other owner, or when that call returns null,
 * the stored _value is returned instead. GetTypeCode reports Double to match.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References.Parameters
{
    public class TechnologicalProcessMassParameter : Parameter<double>
    {
        public TechnologicalProcessMassParameter(ParameterCollection owner, ParameterInfo info)
            : base(owner, info)
        {
        }

        protected override object GetValue()
        {
            double? dseMass = GetDseMass();

            return dseMass ?? _value;
        }

        private double? GetDseMass()
        {
            ReferenceObjectParameters parameters = Owner as ReferenceObjectParameters;
            // Null is returned unless the owner is a ReferenceObjectParameters with a non-null
            // Object, and that null selects the stored-value fallback.
            if (parameters != null && parameters.Object != null && parameters.Object.Class.IsInherit(TechnologyClasses.SingularTechnologyProcess))
            {
                return ((SelroLia.Technology.References.TechnologicalProcess)parameters.Object).GetDseMass();
            }
            return null;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }
    }
}
