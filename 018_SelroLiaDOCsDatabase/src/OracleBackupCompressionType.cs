/*
 * Lists Oracle backup compression choices. Each carries a ResourceKeyDescription that points at a
 * Strings.Texts resource, and nameof makes each key checked at compile time.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Database
{
    public enum OracleBackupCompressionType
    {
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.OracleBackupCompressionAll))]
        ALL,
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.OracleBackupCompressionDataOnly))]
        DATA_ONLY,
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.OracleBackupCompressionMetadataOnly))]
        METADATA_ONLY,
        /// <summary>
        /// NONE is last, so its value is 3; the enum default, 0, is ALL.
        /// </summary>
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.OracleBackupCompressionNone))]
        NONE
    }
}
