using System;
using SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations;

namespace SelroLia.DOCs.ServerProfiler.Common.Tracing
{
    /// <summary>
    /// Представляет опции трейса.
    /// </summary>
    public class TraceOptions : ConnectionOptions
    {
        #region Properties: Static

        /// <summary>
        /// Размер очереди, при котором происходит отчистка очереди.
        /// </summary>
        public const int FlushCount = 200;

        /// <summary>
        /// Время в мс, через которое происходит отчистка очереди запросов профайлера.
        /// </summary>
        public static TimeSpan FlushTimeout = TimeSpan.FromMilliseconds(3000);

        /// <summary>
        /// Время в мс, через которое происходит отчистка очереди запросов профайлера, если в таблицу больше не идут записи.
        /// </summary>
        public static TimeSpan LastRequestTimeout = TimeSpan.FromMilliseconds(7000);

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает или задает значение, указывающее - является ли трейс временным.
        /// </summary>
        public bool Temporary { get; set; }

        /// <summary>
        /// Возвращает или задает значение типа <see cref="bool"/>, указывающее будет ли удалена база данных 
        /// при отключении трейса профайлера.
        /// </summary>
        public bool DeleteDatabase { get; set; } = true;

        /// <summary>
        /// Возвращает или задает максимальное число запросов (страницу), считываемых из таблицы журнала профайлера сервера за один раз.
        /// </summary>
        public int PageSize { get; set; } = 500;

        /// <summary>
        /// Возвращает или задает тайм-аут чтения страницы запросов в журнала профайлера сервера.
        /// </summary>
        public TimeSpan PageTimeout { get; set; } = TimeSpan.FromMilliseconds(20000);

        /// <summary>
        /// Возвращает имя основной базы данных.
        /// </summary>
        public static string DatabaseName => "main";

        /// <summary>
        /// Возвращает тайм-аут блокировки базы данных профайлера на выполнение бэкапа.
        /// </summary>
        public static int BackupLockWaitTimeout => 100;

        /// <summary>
        /// Static and settable, so a change applies to every trace in the process at once.
        /// </summary>
        public static bool NoGrid { get; set; }

        #endregion
    }
}
