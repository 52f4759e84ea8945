/*
 * Bundles the flags and version number for a check-out request, and only its static factories can
 * build one because the constructor is private. Each factory sets its own subset of properties and
 * leaves the rest false or zero, and ToString renders whichever are set.
 */
using System;
using System.Runtime.Serialization;
 
namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CheckOutParameters
	{
		private CheckOutParameters() { }

		public static CheckOutParameters CreateStandard(bool markAsDeleted, bool canSetSignaturesNotActual = false)
		{
			return new CheckOutParameters() { MarkAsDeleted = markAsDeleted, CanSetSignaturesNotActual = canSetSignaturesNotActual };
		}

		public static CheckOutParameters CreateCheckoutVersion(int version, bool canSetSignaturesNotActual)
		{
			return new CheckOutParameters() { Version = version, CanSetSignaturesNotActual = canSetSignaturesNotActual };
		}

		public static CheckOutParameters CreateCheckouDeleted(bool checkoutDeleted)
		{
			return new CheckOutParameters() { CheckoutDeleted = checkoutDeleted };
		}

		public static CheckOutParameters CreateUseLockVersion()
		{
			return new CheckOutParameters() { UseLockVersion = true };
		}

		/// <summary>
		/// The only factory that sets all five values at once. A version of 0 reads the same as no
		/// version, both in ToString and in serialization, where EmitDefaultValue = false omits it.
		/// </summary>
		public static CheckOutParameters CreateFull(bool markAsDeleted, bool canSetSignaturesNotActual, bool checkoutDeleted, bool useLockVersion, int version)
		{
			return new CheckOutParameters()
			{
				MarkAsDeleted = markAsDeleted,
				CanSetSignaturesNotActual = canSetSignaturesNotActual,
				CheckoutDeleted = checkoutDeleted,
				UseLockVersion = useLockVersion,
				Version = version
			};
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual bool MarkAsDeleted { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool CanSetSignaturesNotActual { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual bool CheckoutDeleted { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual bool UseLockVersion { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual int Version { get; set; }

		public override string ToString()
		{
			string result = "CheckOutParameters: ";
			// Remembers the prefix length so the later comparison can tell whether any part was
			// appended.
			int length = result.Length;

			// Parts are appended with no separator, so MarkAsDeleted with Version 3 gives
			// "CheckOutParameters: MarkAsDeletedVersion: 3".
			if (MarkAsDeleted)
				result += "MarkAsDeleted";

			if (CanSetSignaturesNotActual)
				result += "CanSetSignaturesNotActual";

			if (CheckoutDeleted)
				result += "CheckoutDeleted";

			if (UseLockVersion)
				result += "UseLockVersion";

			if (Version != 0)
				result += string.Format("Version: {0}", Version);

			if (length == result.Length)
				result += "All properties default";

			return result;
		}
	}
}
