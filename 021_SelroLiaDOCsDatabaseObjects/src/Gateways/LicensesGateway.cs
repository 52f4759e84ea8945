/*
 * Reads and maintains per-user license quotas in the LicensesQuota system table, each keyed by a
 * user id and license id and holding a total count. Any session can read quotas, while updating
 * and deleting first require an administrator session and then run inside a DatabaseSession opened
 * on the gateway's database. UpdateQuota checks for an existing row, then either updates its count
 * or inserts a new one.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.FluentAPI;
using SelroLia.DOCs.Database.Select;
using LicensesQuota = SelroLia.DOCs.DatabaseObjects.Fields.LicensesQuota;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class LicensesGateway : Gateway
	{
		public LicensesGateway(Gateway parentGateway) : base(parentGateway)
		{
		}

		public LicensesGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		/// <summary>
		/// Rows are mapped by column position, so the fields must stay in UserId, LicenseId,
		/// TotalCount order for ordinals 0 to 2 to match. The stored integer is cast back to
		/// LicenseId.
		/// </summary>
		public IReadOnlyCollection<LicenseQuota> ReadQuotas()
		{
			return SelectQueryBuilder.Create(SystemTables.LicensesQuota, Database)
				.AddField(LicensesQuota.UserId)
				.AddField(LicensesQuota.LicenseId)
				.AddField(LicensesQuota.TotalCount)
				.ExecuteReader
				(
					reader => new LicenseQuota()
					{
						UserId = reader.GetInt32(0),
						LicenseId = (LicenseId)reader.GetInt32(1),
						TotalCount = reader.GetInt32(2),
					},
					true
				);
		}

		public void UpdateQuota(int userId, LicenseId licenseId, int count)
		{
			if (!Session.Access.IsAdministrator)
				throw Fault.Build(FaultType.AccessDenied);

			using( var session = new DatabaseSession( Database ) )
			{
				// Finds out whether this user and license already have a row. For example, setting
				// user 7's count to 10 inserts a row the first time and updates that same row on a
				// second call.
				bool isSet = SelectQueryBuilder.Create(SystemTables.LicensesQuota, session.Database)
					.WithTerm(LicensesQuota.UserId, "=", userId)
					.WithTerm(LicensesQuota.LicenseId, "=", licenseId)
					.SetSelectMode(SelectMode.CheckExistence)
					.ExecuteScalar<bool>(false);

				if(isSet)
				{
					UpdateQueryBuilder.Create(SystemTables.LicensesQuota, session.Database)
						.WithTerm(LicensesQuota.UserId, "=", userId)
						.WithTerm(LicensesQuota.LicenseId, "=", licenseId)
						.SetFieldValue(LicensesQuota.TotalCount, count)
						.ExecuteNonQuery();
				}
				else
				{
					InsertQueryBuilder.Create(SystemTables.LicensesQuota, session.Database)
						.WithSetFieldValue(LicensesQuota.UserId, userId)
						.WithSetFieldValue(LicensesQuota.LicenseId, licenseId)
						.SetFieldValue(LicensesQuota.TotalCount, count)
						.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Removes the quota row for this user and license pair. No existence check is made before
		/// the delete.
		/// </summary>
		public void DeleteQuota(int userId, LicenseId licenseId)
		{
			if (!Session.Access.IsAdministrator)
				throw Fault.Build(FaultType.AccessDenied);

			using (var session = new DatabaseSession(Database))
			{
				DeleteQueryBuilder.Create(SystemTables.LicensesQuota, session.Database)
					.WithTerm(LicensesQuota.UserId, "=", userId)
					.WithTerm(LicensesQuota.LicenseId, "=", licenseId)
					.ExecuteNonQuery();
			}
		}
	}
}
