/*
 * Caches the data type of each characteristic type id in a static dictionary shared by all
 * callers. A cached value is returned under a read lock, and a miss loads the value through
 * CharacteristicsGateway and stores it under the write lock. Clear empties the dictionary so that
 * later calls reload from the database.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public class CharacteristicsDataTypeCache
    {
        static readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        static readonly Dictionary<int, int> _characteristicsDataTypes = new Dictionary<int, int>(16);

        public static int GetCharacteristicDataType(DatabaseGateway database, int characteristicTypeId)
        {
            using (var readLock = new ReadLockSlimHelper(_lock, 60000))
            {
                if (_characteristicsDataTypes.TryGetValue(characteristicTypeId, out int dataType))
                    return dataType;
            }
            // After a miss, the read lock is released, the write lock is taken, and the value is
            // queried and stored without looking in the dictionary again, so an existing entry is
            // overwritten.
            using (var writeLock = new WriteLockSlimHelper(_lock, 60000))
            {
                var charsGateway = new CharacteristicsGateway(database);
                return _characteristicsDataTypes[characteristicTypeId] = charsGateway.GetCharacteristicDataType(characteristicTypeId);
            }
        }

        public static void Clear()
        {
            using (var writeLock = new WriteLockSlimHelper(_lock, 60000))
                _characteristicsDataTypes.Clear();
        }
    }
}
