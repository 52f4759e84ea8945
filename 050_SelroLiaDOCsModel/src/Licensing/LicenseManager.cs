/*
 * Loads, creates, saves and deletes per-user module license quotas and reloads the license key,
 * all through the server connection given at construction. LoadQuotasAsync turns raw server quota
 * records into LicenseQuota objects with their users resolved, while CreateQuota makes a quota
 * that has not been saved yet. The internal update and delete calls are what LicenseQuota reaches
 * through the connection when it commits its edits or removes itself.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Licensing
{
    public class LicenseManager
    {
        /// <summary>
        /// Passed to every LicenseQuota this manager builds, so those quotas reach the server
        /// through this same connection.
        /// </summary>
        private readonly ServerConnection _connection;

        /// <summary>
        /// Создает экземпляр, использую указанное соединение с сервером.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        internal LicenseManager(ServerConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Асинхронно загружает с сервера и возвращает список квот лицензий.
        /// </summary>
        /// <param name="token">Токен, предназначенный для отмены асинхронной задачи.</param>
        public async ValueTask<IReadOnlyCollection<LicenseQuota>> LoadQuotasAsync(CancellationToken token = default)
        {
            // Server records are fetched first so the result list can be sized to their count, and
            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context.
            var loadedQuotas = await _connection.Server.GetLicenseQuotasAsync(token).ConfigureAwait(continueOnCapturedContext: false);
            var result = new List<LicenseQuota>(loadedQuotas.Count);

            var userReference = await _connection.References.GetUsersAsync(token).ConfigureAwait(false);
            foreach (var data in loadedQuotas)
            {
                // Each user is looked up and awaited before the next, so the result keeps the
                // server's order.
                var userObject = await userReference.FindAsync(data.UserId, token).ConfigureAwait(false);
                var quota = new LicenseQuota(_connection, data, userObject);
                result.Add(quota);
            }

            return result;
        }

        /// <summary>
        /// The new quota is marked as added and is sent only when EndChangesAsync is called on it.
        /// </summary>
        public LicenseQuota CreateQuota(ModuleLicense license)
        {
            return new LicenseQuota(_connection, license);
        }

        internal ValueTask<SelroLia.DOCs.Data.LicenseQuota> UpdateQuotaAsync(UserReferenceObject userObject, ModuleLicense license, int count, CancellationToken token = default)
        {
            // Only the user's Id and the license Id go to the server, and the returned record is
            // what the quota adopts.
            return _connection.Server.UpdateQuotaAsync(userObject.Id, license.LicenseId, count, token);
        }

        internal ValueTask DeleteQuotaAsync(int userId, ModuleLicense license, CancellationToken token = default)
        {
            return _connection.Server.DeleteQuotaAsync(userId, license.LicenseId, token);
        }

        public async ValueTask<ReloadLicenseKeyResult> ReloadLicenseKeyAsync(CancellationToken token = default)
        {
            var result = await _connection.Server.ReloadLicenseKeyAsync(token).ConfigureAwait(false);
            return new ReloadLicenseKeyResult(result);
        }
    }
}
