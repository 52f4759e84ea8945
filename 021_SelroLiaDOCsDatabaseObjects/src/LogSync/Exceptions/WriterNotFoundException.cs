namespace SelroLia.DOCs.DatabaseObjects.LogSync.Exceptions
{
    /// <summary>
    /// No write action is registered for the action name of a logged event.
    /// </summary>
    public class WriterNotFoundException : LogSyncBaseException
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WriterNotFoundException"/>
        /// с сообщением об ошибке и именем действия, для которого нет обработчика.
        /// </summary>
        public WriterNotFoundException(string message, string actionName)
            : base(message)
        {
            ActionName = actionName;
        }

        /// <summary>
        /// The action name that has no write action.
        /// </summary>
        public string ActionName { get; }
    }
}
