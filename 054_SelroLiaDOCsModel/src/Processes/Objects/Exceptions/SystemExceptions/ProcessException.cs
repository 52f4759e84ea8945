using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions.SystemExceptions
{
    /// <summary>
    /// Ошибка по процессу.
    /// </summary>
    public sealed class ProcessException : ProcedureException
    {
        /// <summary>
        /// Message returns this text as passed in, and may be null.
        /// </summary>
        private readonly string _message;

        /// <summary>
        /// Создает новую ссылку на ошибку по процессу.
        /// </summary>
        /// <param name="process">Процесс.</param>
        public ProcessException(ProcessReferenceObject process, string message) : base(process)
        {
            _message = message;
        }
        
        /// <inheritdoc />
        public override string Message => _message;
    }
}
