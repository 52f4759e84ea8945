using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка "Не найден маршрут": принятое на шаге решение не ведёт ни к одному переходу.
    /// </summary>
    public sealed class NoSolutionException : ProcedureException
    {
        /// <summary>
        /// Создает новую ссылку на ошибку "Не найден маршрут".
        /// </summary>
        /// <param name="process">Процесс.</param>
        /// <param name="state">Шаг процедуры.</param>
        public NoSolutionException(ProcessReferenceObject process, StateObject state) : base(process, state)
        {
        }

        /// <inheritdoc />
        public override string Message => String.Format(Texts.NoSolutionExceptionStateTaskSubject, State);
    }
}
