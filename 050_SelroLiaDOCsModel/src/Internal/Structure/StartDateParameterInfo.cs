/*
 * Declares a nullable Date system parameter for a start date. Unlike the SystemParameterInfo
 * defaults, it is editable, may be changed from the UI, and has Normal activity status.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class StartDateParameterInfo : SystemParameterInfo
    {
        public StartDateParameterInfo(ParameterGroup group)
            : base(group)
        {
        }

        public override Guid Guid
        {
            get { return new Guid("ECA3EE5C-4B56-4962-9CF1-B046C0D22607"); }
        }

        public override ParameterType Type
        {
            get { return ParameterType.Date; }
        }

        public override string Name
        {
            get { return Texts.StartDateParameterText; }
        }

        public override string Comment
        {
            get { return Texts.StartDateParameterText; }
        }

        public override SystemParameterType SystemType
        {
            get { return SystemParameterType.StartDate; }
        }

        public override bool Nullable
        {
            get { return true; }
        }

        /// <summary>
        /// ChangeFromUIAllowed replaces the base AnyChangeDenied; this is the only system parameter
        /// in these files that overrides EditType.
        /// </summary>
        public override ParameterEditType EditType
        {
            get { return ParameterEditType.ChangeFromUIAllowed; }
        }

        public override bool CanEdit
        {
            get { return true; }
        }

        public override ParameterActivityStatus ActivityStatus
        {
            get { return ParameterActivityStatus.Normal; }
        }
    }
}
