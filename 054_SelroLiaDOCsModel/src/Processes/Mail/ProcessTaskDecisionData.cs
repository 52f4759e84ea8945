using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    /// <summary>
    /// Представляет информацию о решении почтовой задачи, которое принимается автоматически.
    /// </summary>
    public sealed class ProcessTaskDecisionData
    {
        /// <summary>
        /// Возвращает или задает комментарий к действию.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Возвращает или задает описание.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Возвращает или задает список объектов процесса.
        /// </summary>
        public ObjectInfo[] Objects { get; set; }

        /// <summary>
        /// Возвращает или задает список значений, на которые следует изменить переменные процесса.
        /// </summary>
        public ProcessVariableCollection VariableChanges { get; set; }

        /// <summary>
        /// Возвращает или задает список значений, на которые следует изменить локальные переменные процесса.
        /// </summary>
        public ProcessVariableCollection LocalVariableChanges { get; set; }

        /// <summary>
        /// Возвращает или задает список выходящих качающихся дуг.
        /// </summary>
        public Guid[] Solutions { get; set; }

        /// <summary>
        /// Возвращает или задает словарь запрашиваемых пользователей, где ключом является следующее состояние,
        /// которое ожидает следующего пользователя, а значением - пользователь.
        /// </summary>
        /// <remarks>Список пользователей: Key - состояние; Value - запрашиваемый пользователь</remarks>
        public Dictionary<StateObject, User> NextUsers { get; set; }
    }
}
