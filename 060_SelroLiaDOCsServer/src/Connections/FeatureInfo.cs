/*
 * Holds one key feature read by HaspProxy.GetFeatures: its id, seats and expiry.
 * MaintenanceExpirationDate starts at DateTime.MinValue until a matching maintenance feature fills
 * it in.
 */
using System;

namespace SelroLia.DOCs.Server.Connections
{
	class FeatureInfo
	{
		public HASPLicenseID Id { get; private set; }

		public int Seats { get; private set; }

		public DateTime ExpirationDate { get; private set; }

		public DateTime MaintenanceExpirationDate { get; set; }

		public FeatureInfo(HASPLicenseID id, int seats, DateTime expirationDate)
		{
			this.Id = id;
			this.Seats = seats;
			this.ExpirationDate = expirationDate;
			this.MaintenanceExpirationDate = DateTime.MinValue;
		}
	}
}
