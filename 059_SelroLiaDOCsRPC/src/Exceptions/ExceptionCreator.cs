namespace SelroLia.DOCs.RPC.Exceptions
{
    #region Using Directives

    using System;

    using SelroLia.DOCs.RPC.Client;

    using Resources = SelroLia.DOCs.Resources.Strings;

    #endregion

    /// <summary>
    /// Фабрика исключительных ситуаций сервиса.
    /// </summary>
    public static class ExceptionCreator
    {
        #region Static Members

        /// <summary>
        /// Возвращает исключительную ситуацию с текстом о истечении таймаута.
        /// </summary>
        /// <param name="context">Контекст операции.</param>
        /// <param name="address">Адрес сервиса.</param>
        /// <param name="innerException">Вложенная исключительная ситуация.</param>
        public static TimeoutException Timeout(ClientCallContext context, string address, Exception innerException = null)
        {
            // The format receives the address, the method name and the timeout, in that order. The
            // resource text must use placeholders 0, 1 and 2 for them. The context must not be
            // null.
            return new TimeoutException(String.Format(Resources.Messages.OperationTimeoutFormat, address, context.MethodName, context.GetTimeout()), innerException);
        }

        #endregion
    }
}
