using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
    /// <summary>
    /// Представляет многоуровневую группу задач
    /// </summary>
    /// <typeparam name="TKey">Тип ключа группы</typeparam>
    internal class ServerTaskGroup<TKey>
    {
        /// <summary>
        /// Tasks and Groups form one level each; a group can hold tasks directly and also nested
        /// subgroups keyed by TKey.
        /// </summary>
        internal readonly HashSet<ServerTaskCopy> Tasks = new HashSet<ServerTaskCopy>();
        internal readonly Dictionary<TKey, ServerTaskGroup<TKey>> Groups = new Dictionary<TKey, ServerTaskGroup<TKey>>();

        public ServerTaskGroup(TKey key)
        {
            Key = key;
            ExecutingTime = 0;
        }

        /// <summary>
        /// Количество циклов, которое задача может пропустить, чтобы попасть в выполнение.
        /// </summary>
        public double DelayCriterion { get; set; }

        /// <summary>
        /// Пропущено задач.
        /// </summary>
        public double Delay { get; set; }

        /// <summary>
        /// Длительность выполнения задач группы.
        /// </summary>
        public double ExecutingTime { get; set; }

        /// <summary>
        /// Максимальное длительность выполнения задач одной группы.
        /// </summary>
        public double ExecutingTimeCriterion { get; set; }

        /// <summary>
        /// Ключ.
        /// </summary>
        public TKey Key { get; }

        /// <summary>
        /// Группа заблокирована.
        /// </summary>
        public bool IsBlocked { get; set; }

        #region Overrides of Object

        public override int GetHashCode() => Key.GetHashCode();

        /// <summary>
        /// Equality compares only the keys' hash codes, so distinct keys with colliding hashes are
        /// treated as equal.
        /// </summary>
        public override bool Equals(object obj) => obj is ServerTaskGroup<TKey> e && GetHashCode() == e.GetHashCode();

        public override string ToString() => $"{Key} DelayC: {DelayCriterion} Delay: {Delay} Time: {ExecutingTime} TimeC: {ExecutingTimeCriterion} IsBlocked: {IsBlocked}";
        
        #endregion

        /// <summary>
        /// True when some task can run; if the group is blocked, it also needs some non-competitive
        /// task, and that second check does not require the same task to be runnable.
        /// </summary>
        public bool ExistsTaskInGroup()
        {
            if (Tasks.Any(t => t.CanExecuteTask()))
            {
                if (IsBlocked)
                {
                    return Tasks.Any(t => !t.Action.IsCompetitive);
                }

                return true;
            }

            return false;
        }
    }
}
