/*
 * Supplies the shared defaults for an object's built-in parameters. By default they are indexed,
 * visible and system, not nullable or required, have no unit, encryption or certificate, deny any
 * change, and report AccessDenied. The id is computed once in the constructor from the subclass's
 * SystemType and the group, and FieldName is that system type's text. Each concrete subclass
 * supplies its Guid, name, comment and SystemType and overrides only the defaults it differs on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Certificate;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal abstract class SystemParameterInfo : ParameterInfo
    {
        private readonly int _id;

        /// <summary>
        /// The base constructor reads the virtual SystemType before the derived constructor body
        /// runs. This works because every SystemType override here returns a constant.
        /// </summary>
        internal SystemParameterInfo(ParameterGroup group) :
            base(group) =>
            _id = SystemType.GetId(group);

        public override int Id =>
            _id;

        /// <summary>
        /// Source and Refresh both throw NotSupportedException; system parameters are not refreshed
        /// from a SelroLia.DOCs.Data.ParameterInfo.
        /// </summary>
        internal override SelroLia.DOCs.Data.ParameterInfo Source =>
            throw new NotSupportedException();

        internal override void Refresh(SelroLia.DOCs.Data.ParameterInfo source) =>
            throw new NotSupportedException();

        /// <summary>
        /// Length follows the maximum size of the parameter type; the unbounded text subclasses
        /// override it to -1.
        /// </summary>
        public override int Length =>
            Type.MaxSize;

        public override string Format =>
            string.Empty;

        public override int DecimalPlaces =>
            0;

        public override bool IsVisible =>
            true;

        public override ParameterEditType EditType =>
            ParameterEditType.AnyChangeDenied;

        public override bool Nullable =>
            false;

        public override bool IsRequired =>
            false;

        public override object DefaultValue =>
            null;

        public override bool IsIndexed =>
            true;

        public override bool IsFullTextSearchEnabled =>
            false;

        public override bool IsSystem =>
            true;

        public override ParameterActivityStatus ActivityStatus =>
            ParameterActivityStatus.AccessDenied;

        public override Unit Unit =>
            null;

        public override string UserControl =>
            string.Empty;

        public override ObjectPropertiesState PreviousPropertiesState =>
            null;

        public override string FieldName =>
            SystemType.EnumToString();

        public override void FixParameterState()
        { }

        /// <summary>
        /// The default ValueTask&lt;Unit&gt; completes at once with a null unit, matching the Unit
        /// property.
        /// </summary>
        public override ValueTask<Unit> GetUnitAsync(CancellationToken cancellationToken = default) =>
            default;

        public override bool Encrypted =>
            false;

        public override Guid CertificateGuid =>
            Guid.Empty;

        public override Certificate Certificate =>
            null;
    }
}
