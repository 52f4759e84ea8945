using System;

namespace SelroLia.DOCs.Server.Licenses.Keys
{
	/// <summary>
	/// Seats and expiry read from the protection key for one feature; MaintenanceExpirationDate
	/// stays MinValue until a matching maintenance feature sets it.
	/// </summary>
	internal sealed class FeatureInfo
	{
		public ProtectionKeyLicenseID Id { get; }

		public int Seats { get; }

		public DateTime ExpirationDate { get; }

		public DateTime MaintenanceExpirationDate { get; set; }

		public FeatureInfo(ProtectionKeyLicenseID id, int seats, DateTime expirationDate)
		{
			Id = id;
			Seats = seats;
			ExpirationDate = expirationDate;
			MaintenanceExpirationDate = DateTime.MinValue;
		}
	}
}
