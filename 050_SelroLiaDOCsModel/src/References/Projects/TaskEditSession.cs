using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    /// <summary>
    /// Сессия редактирования задачи.
    /// <remarks>Используется только для внутренних целей Системы. Не следует применять этот класс в пользовательских макросах.</remarks>
    /// </summary>
    class TaskEditSession : IDisposable
    {
        /// <summary>
        /// Task whose edit mode is changed for the lifetime of the session.
        /// </summary>
        BaseTaskObject Task;
        TaskEditMode Mode;

        /// <summary>
        /// Сессия редактирования задачи.
        /// </summary>
        /// <param name="task"></param>
        /// <param name="mode"></param>
        public TaskEditSession(BaseTaskObject task, TaskEditMode mode)
        {
            this.Task = task;
            // The previous mode is saved before the new one is set, so Dispose can restore it.
            // Nested sessions therefore have to be disposed in reverse order.
            this.Mode = Task.EditMode;
            Task.EditMode = mode;
        }

        public void Dispose()
        {
            // Restores the saved mode. Calling Dispose twice only sets the same mode again.
            this.Task.EditMode = this.Mode;
        }
    }
}
