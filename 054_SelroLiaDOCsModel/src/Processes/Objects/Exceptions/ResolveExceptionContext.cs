using System;
using System.Linq;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
    /// <summary>
    /// Контекст обработчика исключений.
    /// </summary>
    internal class ResolveExceptionContext
    {
        /// <summary>
        /// Создает новый контекст обработчика исключений.
        /// </summary>
        /// <param name="mode">Режим контекста.</param>
        /// <param name="exceptionTypes">Типы исключений.</param>
        public ResolveExceptionContext(ResolveExceptionContextMode mode, params Type[] exceptionTypes)
        {
            Mode = mode;
            // Null types are dropped and duplicates collapsed, so a null array or an array holding
            // only nulls leaves the list empty.
            ExceptionTypes = exceptionTypes == null ? Array.Empty<Type>() : exceptionTypes.Where(t => t != null).Distinct().ToArray();

            // A context must name at least one exception type; an empty list makes the constructor
            // throw instead of producing a context that matches nothing.
            if (ExceptionTypes.Length == 0)
            {
                throw new InvalidOperationException("No exceptions");
            }
        }

        /// <summary>
        /// Режим контекста.
        /// </summary>
        public ResolveExceptionContextMode Mode { get; }

        /// <summary>
        /// Типы исключений.
        /// </summary>
        public Type[] ExceptionTypes { get; }

        /// <summary>
        /// Проверяет данный тип с этим контекстом.
        /// </summary>
        /// <param name="type">Тип.</param>
        public bool NeedSkip(Type type)
        {
            // A null type is never skipped, whatever the mode.
            if (type == null)
            {
                return false;
            }

            // Include skips every type not in the list; Ignore skips only the listed types. Types
            // are compared exactly, so a derived exception type is not matched by its base type.
            switch (Mode)
            {
                case ResolveExceptionContextMode.Include:
                    return !ExceptionTypes.Any(t => t == type);

                case ResolveExceptionContextMode.Ignore:
                    return ExceptionTypes.Any(t => t == type);

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
