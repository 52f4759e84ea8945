/*
 * Makes the parameter info builder produce generated parameter infos, each starting with the given
 * group id and an empty certificate GUID; the constructors only pass their arguments to the base
 * builder.
 */
using System;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Structure.Builders
{
    public class GeneratedParameterInfoBuilder : ParameterInfoBuilder
    {
        public GeneratedParameterInfoBuilder(ParameterInfo parameterInfo) : base(parameterInfo)
        {
        }

        public GeneratedParameterInfoBuilder(ParameterGroup parameterGroup) : base(parameterGroup)
        {
        }

        public GeneratedParameterInfoBuilder(ParameterGroup parameterGroup, ParameterInfo sourceParameter) : base(parameterGroup, sourceParameter)
        {
        }

        /// <summary>
        /// Any base code calling this override receives a generated parameter info, typed as the
        /// plain ParameterInfo.
        /// </summary>
        protected override SelroLia.DOCs.Data.ParameterInfo CreateParameterInfoTemplate(int groupId)
        {
            return new SelroLia.DOCs.Data.GeneratedParameterInfo { GroupId = groupId, CertificateGuid = Guid.Empty };
        }
    }
}
