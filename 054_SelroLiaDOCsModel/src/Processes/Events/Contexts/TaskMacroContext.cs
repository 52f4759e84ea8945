using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts
{
    /// <summary>
    /// Контекст выполнения системного макроса.
    /// </summary>
    public class TaskMacroContext : MacroContext
    {
        /// <summary>
        /// Конструктор класса <see cref="TaskMacroContext"/>.
        /// </summary>
        /// <param name="process">Процесс согласования, к которому относится задача.</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="process"/> имеет значение null.</exception>
        public TaskMacroContext(ProcessReferenceObject process)
            : this(process, null)
        {
        }

        /// <summary>
        /// Конструктор класса <see cref="TaskMacroContext"/>.
        /// </summary>
        /// <param name="process">Процесс согласования, к которому относится задача.</param>
        /// <param name="objects">Объекты, к которым относится процесс.</param>
        /// <exception cref="ArgumentNullException">Параметр <paramref name="process"/> имеет значение null.</exception>
        public TaskMacroContext(ProcessReferenceObject process, ReferenceObject[] objects) : base(process)
        {
            // The base constructor has already received the same argument before this check runs.
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            this.Process = process;
            // A null objects argument becomes an empty array, so ReferenceObjects is never null.
            // Both properties can be set only in this constructor.
            this.ReferenceObjects = objects ?? Array.Empty<ReferenceObject>();
        }

        /// <summary>
        /// Возвращает или задает процесс, относящийся к задаче
        /// </summary>
        public ProcessReferenceObject Process { get; private set; }

        /// <summary>
        /// Возвращает или задает объекты, к которым относится процесс.
        /// </summary>
        public ReferenceObject[] ReferenceObjects { get; private set; }
    }
}
