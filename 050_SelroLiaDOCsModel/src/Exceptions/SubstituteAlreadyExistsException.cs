using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Заместитель уже объявлен
    /// </summary>
    [System.Serializable]
    public class SubstituteAlreadyExistsException : ServerErrorException
    {
        /// <summary>
        /// Создание нового экземпляра класса
        /// </summary>
        internal SubstituteAlreadyExistsException() : base(Messages.SubstituteAlreadyExistsExceptionMessage, FaultType.SubstituteAlreadyExists)
        {

        }
    }
}
