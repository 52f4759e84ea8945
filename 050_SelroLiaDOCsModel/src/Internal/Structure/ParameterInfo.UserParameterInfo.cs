/*
 * Parameter description backed by a Data.ParameterInfo record. UpdateSource caches the id, guid,
 * nullability and resolved ParameterType, while most other properties read the record live. Unit,
 * certificate and default value are resolved lazily and kept until Refresh. Refresh takes a new
 * record, clears those caches and drops the shared value-list entry. Some getters write back to
 * the record: an unparsable default value is blanked, and a unit guid that no longer resolves is
 * cleared.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Certificate;
using SelroLia.DOCs.Model.References.Units;
using ParameterEditType = SelroLia.DOCs.Model.Structure.ParameterEditType;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using SystemObjectType = SelroLia.DOCs.Model.Structure.SystemObjectType;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class UserParameterInfo : ParameterInfo
    {
        /// <summary>
        /// Leaves _source and the cached key fields unset until a record is supplied through
        /// Refresh.
        /// </summary>
        internal UserParameterInfo( ParameterGroup group )
            : base( group )
        {
        }

        internal UserParameterInfo( Data.ParameterInfo source, ParameterGroup group )
            : base( group )
        {
            UpdateSource( source );
        }

        internal override Data.ParameterInfo Source => _source;

        public override int Id => _id;

        public override Guid Guid => _guid;

        public override ParameterType Type => _type;

        /// <summary>
        /// An empty caption falls back to the column's field name.
        /// </summary>
        public override string Name => String.IsNullOrEmpty( Source.Caption ) ? FieldName : Source.Caption;

        public override string Comment => Source.Comment;

        public override int Length => Source.Length;

        /// <summary>
        /// Numeric types return "N" plus DecimalPlaces, so two places give "N2". Date, time and
        /// date-time types with no stored format use the standard patterns "d", "t" and "g". Every
        /// other case returns the stored format unchanged.
        /// </summary>
        public override string Format
        {
            get
            {
                switch ( Type.TypeId )
                {
                    case ParameterTypeId.Float:
                    case ParameterTypeId.Real:
                    case ParameterTypeId.RealArray:
                    case ParameterTypeId.Double:
                    case ParameterTypeId.DoubleArray:
                        return "N" + DecimalPlaces;

                    case ParameterTypeId.Decimal:
                        return "N" + DecimalPlaces;

                    case ParameterTypeId.Date:
                        if ( String.IsNullOrEmpty( Source.Format ) )
                            return "d";
                        break;

                    case ParameterTypeId.Time:
                        if ( String.IsNullOrEmpty( Source.Format ) )
                            return "t";
                        break;

                    case ParameterTypeId.DateTime:
                        if ( String.IsNullOrEmpty( Source.Format ) )
                            return "g";
                        break;
                }

                return Source.Format;
            }
        }

        /// <summary>
        /// For float types the stored Format holds the decimal count. For example, "3" yields 3,
        /// and text that does not parse yields DefaultMantissaLength. Non-float types always yield
        /// 0.
        /// </summary>
        public override int DecimalPlaces
        {
            get
            {
                if ( !Type.IsFloat )
                    return 0;

                if ( !int.TryParse( Source.Format, out int value ) )
                    return ParameterType.DefaultMantissaLength;

                return value;
            }
        }

        public override bool IsVisible => Source.IsVisible;

        public override ParameterEditType EditType => (ParameterEditType)Source.EditType;

        public override bool Nullable => _nullable;

        public override bool IsRequired => Source.IsRequired;

        public override bool Encrypted => Source.Encrypted;

        public override Guid CertificateGuid => Source.CertificateGuid;

        /// <summary>
        /// The lookup is skipped for an empty guid. While the certificate reference is unavailable
        /// or the guid is not found, the result stays null and the lookup is retried on the next
        /// read.
        /// </summary>
        public override Certificate Certificate
        {
            get
            {
                if ( _certificate == null && CertificateGuid != Guid.Empty )
                    _certificate = Connection.References.Certificates?.Find( CertificateGuid );

                return _certificate;
            }
        }

        /// <summary>
        /// Recomputed on each read while the cached value is null, which includes a nullable
        /// parameter with an empty stored default. The stored text is parsed with the invariant
        /// culture. On failure the stored default is blanked, and a non-nullable parameter falls
        /// back to its type's default value.
        /// </summary>
        public override object DefaultValue
        {
            get
            {
                if ( _defaultValue == null )
                {
                    if ( !Nullable || !String.IsNullOrEmpty( Source.DefaultValue ) )
                    {
                        if ( !Type.TryParseDefaultValue( Source.DefaultValue, CultureInfo.InvariantCulture, out _defaultValue ) )
                        {
                            Source.DefaultValue = String.Empty;

                            if ( !Nullable )
                                _defaultValue = Type.DefaultValue;
                        }
                    }
                }

                return _defaultValue;
            }
        }

        public override bool IsIndexed => Source.IsIndexed;

        public override bool IsFullTextSearchEnabled => Source.IsFullTextSearchEnabled;

        public override ParameterActivityStatus ActivityStatus => Source.ActivityStatus;

        /// <summary>
        /// Editing and deleting require the group's activity status to differ from Normal. Editing
        /// also excludes read-only system objects, and deleting requires the record's system type
        /// to be NotSystem.
        /// </summary>
        public override bool CanEdit => Group.ActivityStatus != GroupActivityStatus.Normal && !( SystemObjectType == SystemObjectType.ReadOnly );

        public override bool CanDelete => Group.ActivityStatus != GroupActivityStatus.Normal && Source.SystemType == Data.SystemObjectType.NotSystem;

        /// <summary>
        /// Only float parameters with a unit guid have a unit. The unit is looked up again when it
        /// is missing or no longer actual, but only while the units reference exists and its group
        /// is Normal; otherwise the previously cached value, possibly null, is returned. A guid
        /// that is not found is cleared on the record, so later reads return null early.
        /// </summary>
        public override Unit Unit
        {
            get
            {
                if ( Source.UnitGuid == Guid.Empty || !Type.IsFloat )
                    return null;

                if ( _unit == null || _unit.IsNotActual )
                {
                    if ( Connection.References.Units != null && Connection.References.Units.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal )
                    {
                        _unit = Connection.References.Units.Find( Source.UnitGuid );

                        if ( _unit == null )
                            Source.UnitGuid = Guid.Empty;
                    }
                }

                return _unit;
            }
        }

        /// <summary>
        /// The list is shared through the connection's ValueListStorage, keyed by parameter guid,
        /// and is null when the record has no list type.
        /// </summary>
        public override ParameterValueList ValueList
        {
            get
            {
                if ( Source.ListType != Data.ParameterValueListType.None )
                    return Connection.ValueListStorage.GetOrCreate( this );

                return null;
            }
        }

        /// <summary>
        /// Each read wraps the record's range data in a new object.
        /// </summary>
        public override ParameterRangeInfo RangeInfo
        {
            get
            {
                if ( Source.RangeInfo == null )
                    return null;

                return new ParameterRangeInfo( Source.RangeInfo );
            }
        }

        public override string UserControl => _source.UserControl;

        public override string FieldName => _source.FieldName;

        /// <summary>
        /// Follows the same rules as Unit and shares the _unit cache, but loads the units reference
        /// asynchronously. A missing reference makes the status check false.
        /// </summary>
        public override async ValueTask<Unit> GetUnitAsync( CancellationToken cancellationToken )
        {
            if ( Source.UnitGuid == Guid.Empty || !Type.IsFloat )
                return null;

            if ( _unit == null || _unit.IsNotActual )
            {
                UnitReference units = await Connection.References.GetUnitsAsync( cancellationToken ).ConfigureAwait( false );

                if ( units?.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal )
                {
                    _unit = await units.FindAsync( Source.UnitGuid, cancellationToken ).ConfigureAwait( false );

                    if ( _unit == null )
                        Source.UnitGuid = Guid.Empty;
                }
            }

            return _unit;
        }

        /// <summary>
        /// The key fields are re-read before the caches are cleared, so lazy getters rebuild from
        /// the new record. The value-list entry is reset only when the new record has a list type.
        /// </summary>
        internal override void Refresh( Data.ParameterInfo source )
        {
            UpdateSource( source );

            _unit = null;
            _defaultValue = null;
            _certificate = null;

            if ( source.ListType != Data.ParameterValueListType.None )
                Group.Connection.ValueListStorage.ResetCache( this );
        }

        /// <summary>
        /// A range must name both a minimum and a maximum parameter. A zero id on either side
        /// throws with the range and parameter names.
        /// </summary>
        public void ValidateRangeInfo()
        {
            if ( RangeInfo != null )
            {
                if ( RangeInfo.MinParameterId == 0 || RangeInfo.MaxParameterId == 0 )
                    throw new InvalidOperationException( String.Format( Resources.Strings.Messages.OneLimitOfRangeNotSet, RangeInfo.Name, Name ) );
            }
        }

        /// <summary>
        /// Every key field is derived from the record here, and the type is resolved from the
        /// record's parameter type.
        /// </summary>
        private void UpdateSource( Data.ParameterInfo source )
        {
            _source = source;
            _id = _source.Key.Id;
            _guid = _source.Key.Guid;
            _nullable = _source.Nullable;
            _type = ParameterType.GetType( _source.ParameterType );
        }

        public override void FixParameterState()
        {
            _source.FixParameterState();
        }

        public override Common.ObjectPropertiesState PreviousPropertiesState => _source.GetPreviousPropertiesState();

        private Data.ParameterInfo _source;
        private int _id;
        private Guid _guid;
        private Unit _unit;
        private object _defaultValue;
        private bool _nullable;
        private ParameterType _type;
        private Certificate _certificate;
    }
}
