/*
 * Exposes a generated task number for a project element as a read-only string parameter.
 * TaskNumberHelper decides both whether a number can be generated and what that number is.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManagement;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProjectManagement.Parameters
{
    public class TaskNumberParameter: Parameter<string>
    {

        public TaskNumberParameter(ParameterCollection owner, ParameterInfo info) :
            base(owner, info)
        {
        }

        public override bool IsReadOnly { get => true; }

        /// <summary>
        /// Emptiness follows CanGenerate, which receives null when the owner is not a project
        /// element.
        /// </summary>
        public override bool IsEmpty { get => !TaskNumberHelper.CanGenerate(GetProjectElemet()); }

        protected override string GetEmptyTValue()
        {
            return string.Empty;
        }

        protected override object GetValue()
        {
            // The number is computed again on every read rather than stored.
            return TaskNumberHelper.Generate(GetProjectElemet());
        }

        protected override void SetValue(object value)
        {
            throw new NotSupportedException();
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.String;
        }

        private ProjectElement GetProjectElemet()
        {
            if (Owner is ReferenceObjectParameters ownerElement)
                return ownerElement.Object as ProjectElement;
            return null;
        }
    }
}
