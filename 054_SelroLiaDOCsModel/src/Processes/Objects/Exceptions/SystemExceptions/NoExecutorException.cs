using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка "Не найден исполнитель": шагу процесса некому отправить задание.
    /// </summary>
    public sealed class NoExecutorException : ProcedureException
    {
        /// <summary>
        /// Создает новую ссылку на ошибку "Не найден исполнитель".
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="state">Шаг процедуры.</param>
        public NoExecutorException(ProcessReferenceObject process, StateObject state) : base(process, state)
        {
        }

        /// <inheritdoc />
        public override string Message => String.Format(Texts.NoExecutorExceptionTaskSubject, Process);
    }
}
