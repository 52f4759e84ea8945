/*
 * Abstract base for mail addresses. Subclasses supply the name, the email and the conversion to a
 * data-layer address. Convert builds a MailUser or EMailAddress from a data address. ToString,
 * hashing, equality and ordering all rest on Name, and equality also requires the same runtime
 * type. Through IConvertible, only conversions to string or to a compatible object type succeed;
 * numeric, boolean, char and date conversions throw.
 */
using System;

using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
	public abstract class MailAddress : IConvertible, IComparable
	{
		public abstract string Name { get; }
		public abstract string Email { get; }

		internal abstract Data.Mail.MailAddress ToServerAddress(MessageAddressType type);

		/// <summary>
		/// The internal constructor means only this assembly can derive from the class.
		/// </summary>
		internal
		MailAddress()
		{ }

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// A positive UserId means a evretro. Otherwise the name is taken as an email address
		/// only if it contains "@". Anything else gives null.
		/// </summary>
		internal static
		MailAddress Convert(ServerConnection connection, Data.Mail.MailAddress addressData)
		{
			if (addressData.UserId > 0)
				return new MailUser(connection, addressData);

			// A null Name with a UserId of zero or less throws here.
			if (addressData.Name.Contains("@"))
				return new EMailAddress(addressData.Name);

			return null;
		}

		#region IConvertible Members

		TypeCode IConvertible.GetTypeCode()
		{
			return TypeCode.Object;
		}

		bool IConvertible.ToBoolean(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		byte IConvertible.ToByte(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		char IConvertible.ToChar(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		DateTime IConvertible.ToDateTime(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		decimal IConvertible.ToDecimal(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		double IConvertible.ToDouble(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		short IConvertible.ToInt16(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		int IConvertible.ToInt32(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		long IConvertible.ToInt64(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		sbyte IConvertible.ToSByte(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		float IConvertible.ToSingle(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		ushort IConvertible.ToUInt16(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		uint IConvertible.ToUInt32(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		ulong IConvertible.ToUInt64(IFormatProvider provider)
		{
			throw new NotImplementedException();
		}

		string IConvertible.ToString(IFormatProvider provider)
		{
			return ToString();
		}

		/// <summary>
		/// Dispatches on the target's TypeCode. String returns Name. Object returns this instance
		/// when the target is its own type or a base type or interface; any other object type
		/// throws InvalidCastException. The other codes reach members that throw
		/// NotImplementedException.
		/// </summary>
		object IConvertible.ToType(Type conversionType, IFormatProvider provider)
		{
			IConvertible convertible = this;

			switch (Type.GetTypeCode(conversionType))
			{
				case TypeCode.Boolean:
					return convertible.ToBoolean(provider);
				case TypeCode.Byte:
					return convertible.ToByte(provider);
				case TypeCode.Char:
					return convertible.ToChar(provider);
				case TypeCode.DateTime:
					return convertible.ToDateTime(provider);
				case TypeCode.Decimal:
					return convertible.ToDecimal(provider);
				case TypeCode.Double:
					return convertible.ToDouble(provider);
				case TypeCode.Int16:
					return convertible.ToInt16(provider);
				case TypeCode.Int32:
					return convertible.ToInt32(provider);
				case TypeCode.Int64:
					return convertible.ToInt64(provider);
				case TypeCode.Object:
					Type t = GetType();

					if (t == conversionType || conversionType.IsAssignableFrom(t))
					{
						return this;
					}

					throw new InvalidCastException(String.Format(Resources.Strings.Messages.TypeConversionNotSupportedError, conversionType.Name));

				case TypeCode.SByte:
					return convertible.ToSByte(provider);
				case TypeCode.Single:
					return convertible.ToSingle(provider);
				case TypeCode.String:
					return convertible.ToString(provider);
				case TypeCode.UInt16:
					return convertible.ToUInt16(provider);
				case TypeCode.UInt32:
					return convertible.ToUInt32(provider);
				case TypeCode.UInt64:
					return convertible.ToUInt64(provider);
				default:
					throw new InvalidCastException(String.Format(Resources.Strings.Messages.TypeConversionNotSupportedError, conversionType.Name));
			}
		}

		#endregion IConvertible Members

		#region IComparable Members

		/// <summary>
		/// Orders by Name through culture-sensitive string.Compare. Any object that is not a
		/// MailAddress, null included, gives -1.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			if (obj is MailAddress)
			{
				return string.Compare(ToString(), obj.ToString());
			}

			return -1;
		}

		/// <summary>
		/// Hashing uses Name, matching Equals, which compares names. A null Name throws here.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// For an object that is not a MailAddress, this falls back to reference equality.
			if (!(obj is MailAddress))
				return base.Equals(obj);

			return Equals((MailAddress)obj);
		}

		protected virtual bool Equals(MailAddress ma)
		{
			// Example: a MailUser and an EMailAddress with the same name are not equal, because
			// their runtime types differ.
			return String.Compare(Name, ma.Name) == 0 && GetType() == ma.GetType();
		}

		#endregion IComparable Members
	}
}
