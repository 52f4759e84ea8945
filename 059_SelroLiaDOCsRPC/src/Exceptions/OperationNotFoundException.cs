namespace SelroLia.DOCs.RPC.Exceptions
{
    #region Using Directives

    using System;

    using Resources = SelroLia.DOCs.Resources.Strings;

    #endregion

    /// <summary>
    /// Исключительная ситуация, вызванная отсутствием описанной операции в сервисе.
    /// </summary>
    [Serializable]
    public class OperationNotFoundException : ServiceException
    {
        #region Constructors

        /// <summary>
        /// Конструктор, устанавливающий свойства по умолчанию.
        /// </summary>
        /// <param name="address">Адрес сервиса.</param>
        /// <param name="operation">Операция сервера.</param>
        public OperationNotFoundException(string address, string operation) : base(GetMessage(address, operation))
        {
        }

        /// <summary>
        /// Конструктор, устанавливающий свойства по умолчанию.
        /// </summary>
        /// <param name="address">Адрес сервиса.</param>
        /// <param name="operation">Операция сервера.</param>
        /// <param name="innerException">Объект исключительной ситуации, которая явилась причиной для текущей исключительной ситуации.</param>
        public OperationNotFoundException(string address, string operation, Exception innerException) : base(GetMessage(address, operation), innerException)
        {
        }

        #endregion

        #region Static Methods

        private static string GetMessage(string address, string operation)
        {
            // As in OperationMismatchException, placeholder 0 is the operation and placeholder 1
            // is the address, which is the reverse of the constructor's order.
            return String.Format(Resources.Texts.ServiceOperationNotFoundFormat, operation, address);
        }

        #endregion
    }
}
