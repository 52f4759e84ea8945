using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Connections;
using SelroLia.DOCs.Server.DatabaseObjects;
using SelroLia.DOCs.Server.Licenses.Keys;

namespace SelroLia.DOCs.Server.Licenses;

/// <summary>
/// Licences of the server's protection key: sessions take seats of the licences of their
/// configuration (one seat a host and licence), limited by the key's seat counts and by the
/// users' quotas. With no key every acquisition is refused with LicenseIsBusy.
/// </summary>
internal static class LicenseManager
{
    private static readonly object _sync = new object();
    private static readonly Dictionary<LicenseId, ProductUsage> _products = new Dictionary<LicenseId, ProductUsage>();
    private static ILicenseKeyInfo _key;
    private static IReadOnlyCollection<LicenseQuota> _quotas = Array.Empty<LicenseQuota>();

    /// <summary>
    /// Looks for the protection key (local, then the licence servers) and reads the users'
    /// quotas. Returns whether a key was found.
    /// </summary>
    public static bool Initialize()
    {
        lock (_sync)
        {
            _key?.Dispose();
            _key = null;
            _products.Clear();

            ILicenseKeyInfo key = new GuardantKeyInfo();
            try
            {
                if (key.Initialize(new long[] { 0 }, Array.Empty<string>(), 0))
                    _key = key;
            }
            catch (Exception exception)
            {
                NLogHelper.Log.Warn(exception, "Protection key is not available");
            }

            if (_key == null)
            {
                key.Dispose();
                NLogHelper.Log.Warn("No protection key found: sessions that need a licence are refused");
            }
            else
            {
                NLogHelper.Log.Info($"Protection key ID {_key.KeyId}");
            }
        }

        ReloadQuotas();
        return _key != null;
    }

    public static List<IProductUsage> Acquire(int hostId, int userId, LicenseId licenseId)
        => Acquire(hostId, userId, new[] { licenseId });

    /// <summary>
    /// Takes one seat of each licence for the host, all or nothing.
    /// </summary>
    public static List<IProductUsage> Acquire(int hostId, int userId, ICollection<LicenseId> licenseIds)
    {
        lock (_sync)
        {
            var products = new List<IProductUsage>(licenseIds.Count);
            try
            {
                if (_key == null)
                    throw Fault.Build(FaultType.LicenseIsBusy, "0", licenseIds.FirstOrDefault());

                _key.ValidateLicense(licenseIds);

                foreach (var licenseId in licenseIds)
                {
                    if (!_products.TryGetValue(licenseId, out var product))
                        _products.Add(licenseId, product = new ProductUsage(licenseId, GetLicenseCount(licenseId), _key.KeyId));

                    if (!IsWithinQuota(userId, hostId, licenseId) || !product.Lock(hostId))
                        throw Fault.Build(FaultType.LicenseIsBusy, "1", licenseId);

                    products.Add(product);
                }
            }
            catch
            {
                foreach (ProductUsage product in products)
                    product.Unlock(hostId);

                throw;
            }

            return products;
        }
    }

    /// <summary>
    /// Gives back one seat of each product for the host. A null list is ignored.
    /// </summary>
    public static void Release(int hostId, List<IProductUsage> products)
    {
        if (products == null)
            return;

        lock (_sync)
        {
            foreach (var product in products.OfType<ProductUsage>())
                product.Unlock(hostId);
        }
    }

    public static long GetEvaluationTicks()
    {
        lock (_sync)
            return _key?.GetEvaluationTicks() ?? 0;
    }

    public static LicenseKeyInfo GetLicenseKeyInfo()
    {
        lock (_sync)
            return _key?.GetLicenseKeyInfo() ?? new LicenseKeyInfo();
    }

    /// <summary>
    /// Every licence the key holds seats of, with the seats still free.
    /// </summary>
    public static List<AvailableProductLicense> GetAvailableProductLicenses()
    {
        lock (_sync)
        {
            var infos = new List<AvailableProductLicense>();
            foreach (LicenseId licenseId in Enum.GetValues(typeof(LicenseId)))
            {
                if (licenseId == LicenseId.NotDefined)
                    continue;

                var info = new AvailableProductLicense { LicenseId = licenseId };
                if (_products.TryGetValue(licenseId, out var product))
                {
                    info.TotalCount = product.MaxCount;
                    info.AccessibleCount = product.GetAccessibleCount();
                }
                else
                {
                    info.TotalCount = info.AccessibleCount = GetLicenseCount(licenseId);
                }

                if (info.TotalCount > 0)
                    infos.Add(info);
            }

            return infos;
        }
    }

    /// <summary>
    /// The users' quotas, with the seats of each quota still free.
    /// </summary>
    public static IReadOnlyCollection<LicenseQuota> GetQuotas()
    {
        lock (_sync)
        {
            return _quotas.Select(quota => new LicenseQuota
            {
                UserId = quota.UserId,
                LicenseId = quota.LicenseId,
                TotalCount = quota.TotalCount,
                AvailableCount = Math.Max(0, quota.TotalCount - GetUserHostCount(quota.UserId, quota.LicenseId)),
            }).ToList();
        }
    }

    public static LicenseQuota UpdateQuota(int userId, LicenseId licenseId, int count, DatabaseGateway database, ClientSessionData session)
    {
        new LicensesGateway(database, session).UpdateQuota(userId, licenseId, count);
        ReloadQuotas(database);

        return GetQuotas().FirstOrDefault(quota => quota.UserId == userId && quota.LicenseId == licenseId);
    }

    public static void DeleteQuota(int userId, LicenseId licenseId, DatabaseGateway database, ClientSessionData session)
    {
        new LicensesGateway(database, session).DeleteQuota(userId, licenseId);
        ReloadQuotas(database);
    }

    /// <summary>
    /// Looks for the protection key again (administrators only). Seats already taken are kept by
    /// their sessions; new seats are counted on the key found now.
    /// </summary>
    public static ReloadLicenseKeyResult ReloadLicenseKey(ClientSessionData session)
    {
        if (session == null || !session.Access.IsAdministrator)
            throw Fault.Build(FaultType.AccessDenied);

        try
        {
            var found = Initialize();
            return new ReloadLicenseKeyResult
            {
                Success = found,
                Message = found ? $"Key ID {GetLicenseKeyInfo().HaspID}" : Properties.Resources.ServerLicenseNotFoundError,
            };
        }
        catch (Exception exception)
        {
            return new ReloadLicenseKeyResult { Success = false, Message = exception.Message };
        }
    }

    /// <summary>
    /// Seats of a licence on the key, over all key codes that grant it.
    /// </summary>
    private static int GetLicenseCount(LicenseId licenseId)
        => _key == null ? 0 : licenseId.GetProtectionKeyLicenseIds().Sum(id => _key.GetLicenseCount(id));

    /// <summary>
    /// A user with a quota of a licence may hold it on at most that many hosts (a host that holds
    /// it already takes no new seat).
    /// </summary>
    private static bool IsWithinQuota(int userId, int hostId, LicenseId licenseId)
    {
        var quota = _quotas.FirstOrDefault(q => q.UserId == userId && q.LicenseId == licenseId);
        if (quota == null)
            return true;

        var hosts = GetUserHosts(userId, licenseId);
        return hosts.Contains(hostId) || hosts.Count < quota.TotalCount;
    }

    private static int GetUserHostCount(int userId, LicenseId licenseId) => GetUserHosts(userId, licenseId).Count;

    private static HashSet<int> GetUserHosts(int userId, LicenseId licenseId)
        => new HashSet<int>(SessionManager.GetSessions()
            .Where(s => s.UserId == userId && s.Products != null && s.Products.Any(p => p.License == licenseId))
            .Select(s => s.HostId));

    private static void ReloadQuotas(DatabaseGateway database = null)
    {
        try
        {
            IReadOnlyCollection<LicenseQuota> quotas;
            if (database != null)
            {
                quotas = new LicensesGateway(database, null).ReadQuotas();
            }
            else
            {
                using var connection = ApplicationServerService.CreateDatabaseConnection();
                quotas = new LicensesGateway(connection, null).ReadQuotas();
            }

            lock (_sync)
                _quotas = quotas;
        }
        catch (Exception exception)
        {
            NLogHelper.Log.Warn(exception, "Licence quotas are not read");
        }
    }
}
