/*
 * Lists PostgreSql backup formats under one-letter names, so ToString on a value gives p, c, d or
 * t. Each carries a ResourceKeyDescription whose Strings.Texts key names it Plain, Custom,
 * Directory or Tar; p comes first, so it is the default.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.ServerResources;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Типы резервных копий БД PostgreSQL
    /// </summary>
    public enum PostgreSqlBackupType
    {
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.PostgreBackupTypePlain), "ResourceDescription", false)]
        p,
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.PostgreBackupTypeCustom), "ResourceDescription", false)]
        c,
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.PostgreBackupTypeDirectory), "ResourceDescription", false)]
        d,
        [ResourceKeyDescription(typeof(Strings.Texts), nameof(Strings.Texts.PostgreBackupTypeTar), "ResourceDescription", false)]
        t
    }
}
