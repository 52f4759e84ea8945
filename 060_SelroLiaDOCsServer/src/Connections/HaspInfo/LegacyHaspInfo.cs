/*
 * Reads licenses from an older key whose memory holds fixed structures instead of features.
 * Initialize logs into the key, copies its classic header, license table, main memory block,
 * license memory and per-license counters into one HaspMemoryStruct, checks that the server
 * license and the current UI culture's country are present, and then logs in a second time using
 * the server's program number. The remaining members only decode that cached memory: program
 * numbers come from a license table position, seat counts from the counter array, and support and
 * test-run ends from packed dates in main memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Server.Properties;

namespace SelroLia.DOCs.Server.Connections.HaspInfo
{
    using Resources = SelroLia.DOCs.Server.Properties.Resources;
    internal class LegacyHaspInfo : IHaspInfo
    {
        private const string _vendorCode = "<LEGACY_VENDOR_CODE_PLACEHOLDER>";

        private const int legacyNumber = 0;
        private const int CLASSIC_LICENSES = 28;
        private const int FIRST_LICENSE = 29;

        /// <summary>
        /// Two separate logins: the first reads the key memory, the second is made under the
        /// server's program number.
        /// </summary>
        private HaspProxy _legacyLock;
        private HaspProxy _serverLock;

        /// <summary>
        /// Filled in full by Initialize; every member reads this cached copy rather than the key.
        /// </summary>
        private HaspMemoryStruct _hms;

        public ulong KeyId => _hms.classic.HaspID;

        public bool Initialize(long userDefinedKeyId)
        {
            // Only key discovery is supported; asking for a particular key throws.
            if (userDefinedKeyId != 0)
            {
                throw new InvalidOperationException();
            }
            bool result = false;
            string errorMessage = string.Empty;

            _legacyLock = new HaspProxy();
            result = _legacyLock.LoginLocal(_vendorCode, out errorMessage);
            if (!result)
            {
                // Falls back from a local to a remote key, using program number 0 for this first
                // login.
                result = _legacyLock.LoginRemote(_vendorCode, legacyNumber, out errorMessage);
            }
            if (!result)
            {
                throw new Exception(string.Format(Resources.LegacyKeyNotFoundError, 1, errorMessage));
            }

            _hms = new HaspMemoryStruct();
            // The first 48 bytes of the first memory area hold the classic header, which gives the
            // table size and the offset and size of the extended memory.
            byte[] classicMemoryBytes = _legacyLock.Read(false, 0, 48);
            GCHandle h = GCHandle.Alloc(classicMemoryBytes, GCHandleType.Pinned);
            try
            {
                _hms.classic = (HaspClassicMemory)Marshal.PtrToStructure(
                    h.AddrOfPinnedObject(),
                    typeof(HaspClassicMemory));
            }
            finally
            {
                h.Free();
            }
            _hms.LicenseTable = new ushort[_hms.classic.LicenseTableSize];
            h = GCHandle.Alloc(_hms.LicenseTable, GCHandleType.Pinned);
            try
            {
                // The extended memory starts with the license table, LicenseTableSize entries of
                // two bytes each, and main memory follows it; only the table bytes are copied
                // here.
                classicMemoryBytes = _legacyLock.Read(false, _hms.classic.ExtendedMemoryOffset, _hms.classic.ExtendedMemorySize);
                Marshal.Copy(
                    classicMemoryBytes,
                    0,
                    h.AddrOfPinnedObject(),
                    _hms.classic.LicenseTableSize * 2);
            }
            finally
            {
                h.Free();
            }

            HaspMainMemory mainMemory = new HaspMainMemory();
            // GCHandle.Alloc boxes the struct, so the copy fills the boxed object and the result
            // is read back through h.Target, not from the local variable.
            h = GCHandle.Alloc(mainMemory, GCHandleType.Pinned);
            try
            {
                int mainMemoryBytesCount = Marshal.SizeOf(typeof(HaspMainMemory));
                // The count is capped by the bytes left after the table, so a shorter block leaves
                // the remaining main memory fields at zero.
                Marshal.Copy(
                    classicMemoryBytes,
                    _hms.classic.LicenseTableSize * 2,
                    h.AddrOfPinnedObject(),
                    Math.Min(_hms.classic.ExtendedMemorySize - _hms.classic.LicenseTableSize * 2, mainMemoryBytesCount));
                _hms.main = (HaspMainMemory)h.Target;
            }
            finally
            {
                h.Free();
            }

            // The second memory area (first argument true) starts with 112 bytes, matching the 56
            // two-byte fields of HaspLicenseMemory.
            classicMemoryBytes = _legacyLock.Read(true, 0, 112);
            h = GCHandle.Alloc(classicMemoryBytes, GCHandleType.Pinned);
            try
            {
                _hms.license = (HaspLicenseMemory)Marshal.PtrToStructure(
                    h.AddrOfPinnedObject(),
                    typeof(HaspLicenseMemory));
            }
            finally
            {
                h.Free();
            }

            // Two counters per table entry follow those 112 bytes, so for a table of 10 entries 40
            // bytes are read into 20 counters.
            _hms.DynamicLicenses = new ushort[_hms.classic.LicenseTableSize * 2];
            h = GCHandle.Alloc(_hms.DynamicLicenses, GCHandleType.Pinned);
            try
            {
                classicMemoryBytes = _legacyLock.Read(true, 112, _hms.classic.LicenseTableSize * 4);
                Marshal.Copy(
                    classicMemoryBytes,
                    0,
                    h.AddrOfPinnedObject(),
                    _hms.classic.LicenseTableSize * 4);
            }
            finally
            {
                h.Free();
            }

            // The key must list the server license in its table, or start-up fails before the
            // country is checked.
            int programNumber = GetProgramNumber(HASPLicenseID.hliDOCsServer15);
            if (programNumber < 0)
            {
                throw new Exception(Resources.ServerLicenseNotFoundError);
            }
            // The UI culture selects which country bit the key must carry: ru needs Russia, en
            // needs USA, cs needs Czech; any other culture is rejected.
            switch (ProductConfiguration.UICulture.Name)
            {
                case "ru":
                    if ((_hms.classic.Country & HaspCountry.RUSSIA_COUNTRY) == 0)
                    {
                        throw new Exception(Resources.ServerLicenseNotFoundError);
                    }
                    break;
                case "en":
                    if ((_hms.classic.Country & HaspCountry.USA_COUNTRY) == 0)
                    {
                        throw new Exception(Resources.ServerLicenseNotFoundError);
                    }
                    break;
                case "cs":
                    if ((_hms.classic.Country & HaspCountry.CZECH_COUNTRY) == 0)
                    {
                        throw new Exception(Resources.ServerLicenseNotFoundError);
                    }
                    break;
                default:
                    throw new Exception(Resources.ServerLicenseNotFoundError);
            }

            _serverLock = new HaspProxy();
            result = _serverLock.LoginLocal(_vendorCode, out errorMessage);
            if (!result)
            {
                result = _serverLock.LoginRemote(_vendorCode, programNumber, out errorMessage);
            }
            if (!result)
            {
                // The number 2 in the message tells this login failure apart from the first login,
                // which reports 1.
                throw new Exception(string.Format(Resources.LegacyKeyNotFoundError, 2, errorMessage));
            }

            return true;
        }

        public long GetEvalutionTicks()
        {
            // Returns 0 when the test-run flag is not set; otherwise the packed date is decoded
            // with 2000 added to the year.
            if ((_hms.main.Flags & HaspMainMemoryFlags.fOperationTesting14) != 0)
            {
                ushort data = _hms.main.OperationTestingEnd14;
                DateTime startDate = new DateTime(DateUtils.ProtectGetYear(data) + 2000, DateUtils.ProtectGetMonth(data), DateUtils.ProtectGetDay(data));
                return startDate.Ticks;
            }
            return 0;
        }

        public int GetLicenseCount(HASPLicenseID haspLicenseId)
        {
            // Program numbers are table positions offset by FIRST_LICENSE, so a negative value
            // means the license is not in the table.
            int i = GetProgramNumber(haspLicenseId);
            if (i < 0)
            {
                return 0;
            }

            int licenseCount = 0;
            if (_hms.DynamicLicenses != null)
            {
                // Converts the program number back to a table position and doubles it, since
                // counters come in pairs; example: program number 32 gives position 3 and counter
                // index 6, the first of that pair.
                i = i - FIRST_LICENSE;
                i += i;
                licenseCount = _hms.DynamicLicenses[i];
            }
            if (licenseCount < 0)
            {
                return 0;
            }

            return licenseCount;
        }

        public LicenseKeyInfo GetLicenseKeyInfo()
        {
            LicenseKeyInfo info = new LicenseKeyInfo();

            ulong keyId;
            string serverAddress;
            _legacyLock.GetHaspInfo(out serverAddress, out keyId);
            info.HaspID = keyId;
            info.ServerAddress = serverAddress;

            var data = _hms.main.SupportEnd14;
            // The support end is always decoded; the test-run end is added only when its flag is
            // set.
            info.SupportEndDate = new DateTime(DateUtils.ProtectGetYear(data) + 2000, DateUtils.ProtectGetMonth(data), DateUtils.ProtectGetDay(data));

            if ((_hms.main.Flags & HaspMainMemoryFlags.fOperationTesting14) != 0)
            {
                data = _hms.main.OperationTestingEnd14;
                info.OperationTestingEndDate = new DateTime(DateUtils.ProtectGetYear(data) + 2000, DateUtils.ProtectGetMonth(data), DateUtils.ProtectGetDay(data));
            }

            return info;
        }

        public void ValidateLicense(IEnumerable<SelroLia.DOCs.Data.LicenseId> licenseIds)
        {
            var data = _hms.main.SupportEnd14;
            DateTime endDate = new DateTime(DateUtils.ProtectGetYear(data) + 2000, DateUtils.ProtectGetMonth(data), DateUtils.ProtectGetDay(data));
            // A build newer than the support end fails with code 3.
            if (ProductConfiguration.BuildTime > endDate)
            {
                throw Fault.Build(FaultType.DatabaseError, 3);
            }
            // A test-run end is enforced only while the test flag is set, and is compared with the
            // current time, failing with code 2.
            if ((_hms.main.Flags & HaspMainMemoryFlags.fOperationTesting14) != 0)
            {
                data = _hms.main.OperationTestingEnd14;
                endDate = new DateTime(DateUtils.ProtectGetYear(data) + 2000, DateUtils.ProtectGetMonth(data), DateUtils.ProtectGetDay(data));
                if (DateTime.Now > endDate)
                {
                    throw Fault.Build(FaultType.DatabaseError, 2);
                }
            }
        }

        /// <summary>
        /// Scans the table until an entry of 0, which ends the used part. Example: table 552, 571,
        /// 0 and license 571 give position 1, returned as 30.
        /// </summary>
        private int GetProgramNumber(HASPLicenseID haspLicenseId)
        {
            if (_hms.LicenseTable == null)
            {
                return -1;
            }

            for (int i = 0; i < _hms.classic.LicenseTableSize; i++)
            {
                if (_hms.LicenseTable[i] == 0)
                {
                    break;
                }

                if (_hms.LicenseTable[i] == (ushort)haspLicenseId)
                {
                    return (i + FIRST_LICENSE);
                }
            }

            return -1;
        }
    }
}
