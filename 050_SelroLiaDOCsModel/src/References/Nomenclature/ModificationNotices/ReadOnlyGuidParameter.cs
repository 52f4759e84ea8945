/*
 * GUID parameters that only administrators may edit: read-only unless the parameter group's
 * connection reports administrator rights; the two subclasses only pass owner and info to the
 * base.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ModificationNotices
{
    public abstract class ReadOnlyGuidParameter : GuidParameter
    {
        public ReadOnlyGuidParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info) { }

        /// <summary>
        /// Evaluated on every read, so it follows the connection's current administrator flag.
        /// </summary>
        public override bool IsReadOnly => !ParameterInfo.Group.Connection.IsAdministrator;
    }

    public class EditStageParameter : ReadOnlyGuidParameter
    {
        public EditStageParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info) { }
    }

    public class ReadonlyStageParameter : ReadOnlyGuidParameter
    {
        public ReadonlyStageParameter(ParameterCollection owner, ParameterInfo info) : base(owner, info) { }
    }
}
