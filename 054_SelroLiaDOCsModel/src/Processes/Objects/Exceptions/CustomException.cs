using System;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
    /// <summary>
    /// Исключение, вызванное макросом процесса (RaiseException): текст задаёт макрос, причина — во внутреннем исключении.
    /// </summary>
    [Serializable]
    public sealed class CustomException : Exception
    {
        public CustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
