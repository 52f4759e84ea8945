/*
 * Trigger for process server tasks that schedules execution no earlier than a stored WaitUntil
 * moment. WaitUntil and CreationDate are both cut to whole seconds when set, including when XML
 * deserialization sets them through their attributes. The parameterless constructor uses
 * DateTime.MinValue, so such a trigger fires at the current time.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    /// <summary>
    /// Триггер серверной задачи процессов.
    /// </summary>
    public sealed class ProcessesTaskTrigger : Trigger
    {
        /// <summary>
        /// Backing fields hold values already cut to whole seconds by the property setters.
        /// </summary>
        private DateTime _waitUntil;
        private DateTime _creationDate;

        /// <summary>
        /// Создает триггер задачи процессов.
        /// </summary>
        public ProcessesTaskTrigger() : this(DateTime.MinValue)
        {
            // Nothing.
        }

        /// <summary>
        /// Создает триггер задачи процессов.
        /// </summary>
        public ProcessesTaskTrigger(DateTime waitUntil)
        {
            // Set to local now on every construction; during XML deserialization the stored
            // attribute then overwrites it.
            CreationDate = DateTime.Now;
            WaitUntil = waitUntil;
        }

        /// <summary>
        /// Ждать до.
        /// </summary>
        [XmlAttribute]
        public DateTime WaitUntil
        {
            get => _waitUntil;
            // Goes through EscapeMilliseconds, so a value read back never has a fraction of a
            // second.
            set => _waitUntil = EscapeMilliseconds(value);
        }

        /// <summary>
        /// Дата создания.
        /// </summary>
        [XmlAttribute]
        public DateTime CreationDate
        {
            get => _creationDate;
            set => _creationDate = EscapeMilliseconds(value);
        }

        /// <inheritdoc />
        public override string Name => Texts.TriggerTasksOfBusinessProcessesText;

        /// <inheritdoc />
        public override DateTime GetExecuteTime(DateTime lastExecuteTime)
        {
            // lastExecuteTime is ignored; only the current local time and WaitUntil decide the
            // result.
            var now = DateTime.Now;
            // Returns the later of the two, for example WaitUntil 10:00:00 checked at 09:59:30
            // gives 10:00:00, and checked at 10:00:05 gives 10:00:05.
            return now > WaitUntil ? now : WaitUntil;
        }

        private static DateTime EscapeMilliseconds(DateTime value)
        {
            // Subtracts the sub-second remainder of the ticks, for example 12:00:05.750 becomes
            // 12:00:05.000; AddTicks keeps the Kind of the value.
            return value.AddTicks(-value.Ticks % TimeSpan.TicksPerSecond);
        }
    }
}
