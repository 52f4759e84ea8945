using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Data.Search
{
	[DataContract]
	public class SearchField : Operand
	{
		#region Константы
		public const string PathItemsSeparator = ".";
		#endregion
		#region Свойства
		public override bool IsField => true;

		[DataMember( Order = 100, EmitDefaultValue = false )]
		public virtual List<int> PathToParameter { get; set; }

		[DataMember( Order = 101, EmitDefaultValue = false )]
		public virtual int ParameterId { get; set; }

		[DataMember( Order = 102, EmitDefaultValue = false )]
		public virtual SearchTargets SearchTarget { get; set; }

		/// <summary>
		/// System fields are stored as negative parameter ids; example: system field 5 is kept as
		/// ParameterId -5.
		/// </summary>
		public bool IsSystem => ParameterId < 0;

		public SystemFields SystemField
		{
			// Zero is returned for non-system fields, including ParameterId 0. The client sends a
			// system field by its s_ number (SystemFieldValues: an object's guid is -6, s_Guid); the
			// server's readers and tables name it by the plain member, the object's id and guid by the
			// columns its record keeps them in (Id, ObjectGuid).
			get => IsSystem ? ToPlainField( (SystemFields)( -ParameterId ) ) : (SystemFields)0;
			set => ParameterId = -(int)value;
		}
		#endregion

		/// <summary>
		/// The server's own member for a client's s_ system field: the object's id and guid the
		/// columns its record keeps them in (Id, ObjectGuid), another s_ field the plain member of its
		/// name (s_Version: Version); any other field as it is.
		/// </summary>
		public static SystemFields ToPlainField( SystemFields field )
		{
			if ( field == SystemFields.s_Guid )
				return SystemFields.ObjectGuid;
			if ( field == SystemFields.s_ObjectID )
				return SystemFields.Id;
			string name = field.ToString();
			return name.StartsWith( "s_", StringComparison.Ordinal ) && Enum.TryParse( name.Substring( 2 ), true, out SystemFields plain ) ? plain : field;
		}

		public override string ToString()
		{
			string field;

			if ( IsSystem )
				field = SystemField.EnumToString();
			else if ( SearchTarget == SearchTargets.ObjectStages )
				field = $"ObjectStageParameter{ParameterId}";
			else if ( SearchTarget == SearchTargets.StructureTypes )
				field = $"StructureTypeParameter{ParameterId}";
			else if ( SearchTarget == SearchTargets.Characteristics )
				field = $"CharacteristicsTypeParameter{ParameterId}";
			else
				field = $"Parameter{ParameterId}";

			if ( PathToParameter.IsNullOrEmpty() )
				return field;

			// Example: path 2,4 with parameter 9 gives "Group2.Group4.Parameter9".
			var pathItems = PathToParameter.Select( x => $"Group{x}" ).Concat( field );
			return string.Join( PathItemsSeparator, pathItems );
		}

		public override IEnumerable<int> GetGroups()
		{
			return PathToParameter ?? base.GetGroups();
		}

		public override IEnumerable<int> GetParameters()
		{
			// System fields report no parameter ids.
			return IsSystem ? base.GetParameters() : new[] { ParameterId };
		}

		public override bool ContainsGroup( int groupId )
		{
			return PathToParameter != null && PathToParameter.Contains( groupId );
		}

		public override int FirstGroup()
		{
			return PathToParameter?.Count > 0 ? PathToParameter[0] : 0;
		}

		/// <summary>
		/// endIndex is inclusive; example: path 1,2,3 with start 1 and end 1 hashes "2". The first
		/// 8 bytes of the SHA hash form the result.
		/// </summary>
		public virtual ulong GetHashOfPathToParameter( int startIndex = 0, int endIndex = int.MaxValue )
		{
			var pathItems = string.Join(PathItemsSeparator, 
				PathToParameter.Skip( startIndex ).Take( ( endIndex != int.MaxValue ? endIndex + 1 : PathToParameter.Count ) - startIndex));
			return BitConverter.ToUInt64(ShaHelper.GetHashBytes( pathItems), 0);
		}

		public override object Clone()
		{
			// SystemField is set first, then ParameterId overwrites it, so the copied id wins; the
			// path list is copied, not shared.
			return new SearchField
			{
				SystemField = SystemField,
				PathToParameter = PathToParameter?.ToList(),
				SearchTarget = SearchTarget,
				ParameterId = ParameterId
			};
		}
	}
}
