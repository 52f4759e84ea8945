/*
 * Acts as the data-contract base for error payloads. Subclasses call Register so that the
 * serializer learns them through the KnownType method GetKnownTypes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common
{
	[DataContract]
	[KnownType( "GetKnownTypes" )]
	public abstract class ErrorData
	{
		#region Methods

		private static readonly HashSet<Type> _knownTypes = new HashSet<Type>();

		public static void Register<TType>()
			where TType : ErrorData
		{
			Type type = typeof (TType);
			if (type == typeof( ErrorData ))
				return;

			// Repeated registrations of the same type are ignored by the set.
			_knownTypes.Add( type );
		}

		// ReSharper disable once UnusedMember.Local
		private static IEnumerable<Type> GetKnownTypes()
		{
			return _knownTypes;
		}

		#endregion
	}
}
