using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Inactive is 0, so a zero value reads as inactive.
    /// </summary>
    public enum OptionStatus
    {
        /// <summary>
        /// <para>Значение параметра <c>Состояние</c> опции</para>
        /// <para>Неактивные опции не отображаются на панели информации.</para>
        /// <para>Нередактируемые вариантом.</para>
        /// </summary>
        Inactive,

        /// <summary>
        /// <para>Значение параметра <c>Состояние</c> опции</para>
        /// <para>Активные опции заполняются для каждого исполнения изделия.</para>
        /// <para>Добавлять или удалять активные опции можно только вручную.</para>
        /// <para>Можно редактировать вручную.</para>
        /// </summary>
        Active
    }
}
