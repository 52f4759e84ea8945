using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Возникает при ошибке удаления характеристики. Имеет ненулевое использование.
    /// </summary>
    [System.Serializable]
    public class DeleteCharacteristicWithUsagesException : ServerErrorException
    {
        /// <summary>
        /// Создание нового экземпляра класса 
        ///</summary>
        public DeleteCharacteristicWithUsagesException() : base(Messages.DeleteCharacteristicWithUsagesError, FaultType.DeleteCharacteristicWithUsages)
        {

        }
    }
}
