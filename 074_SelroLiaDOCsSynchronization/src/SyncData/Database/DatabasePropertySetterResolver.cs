/*
 * Adapts the generic property-setter step to database rows. Set passes the row index of the
 * DatabaseObject and the value to the SetValue delegate. That delegate must be assigned before Set
 * is called, and its (row, value) shape matches DataColumnWriter.SetValue.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal sealed class DatabasePropertySetterResolver : PropertySetterResolver<FieldInfo, Synchronization.Database.DatabaseObject>
	{
		public DatabasePropertySetterResolver(FieldInfo propertyInfo) : base(propertyInfo)
		{
		}

		public Action<int, object> SetValue { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void Set(Synchronization.Database.DatabaseObject obj, object value)
		{
			SetValue(obj.Row, value);
		}
	}
}
