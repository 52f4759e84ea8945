using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка срыва сроков процесса.
    /// </summary>
    public class GlobalDurationException : DurationException
    {
        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков процесса.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="endTime">Дата завершения.</param>
        public GlobalDurationException(ProcessReferenceObject process, DateTime endTime) : base(process, endTime)
        {
            // Nothing.
        }

        /// <summary>
        /// Создает новую ссылку на ошибку срыва сроков процесса.
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="state">Процедура.</param> 
        /// <param name="endTime">Дата завершения.</param>
        public GlobalDurationException(ProcessReferenceObject process, StateObject state, DateTime endTime) : base(process, state, endTime)
        {
            // Nothing.
        }
    }
}
