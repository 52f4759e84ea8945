using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Exceptions
{
    /// <summary>
    /// Возникает, когда движок не может найти файл печатной формы,
    /// но ему нужна печатная форма для открытия графического файла.
    /// </summary>
    public class BOMReportFileNotFoundException : ModelException
    {
        /// <summary>
        /// Создание нового экземпляра класса 
        /// </summary>
        /// <param name="bomReportFileName">имя файла печатной формы</param>
        public BOMReportFileNotFoundException(string bomReportFileName)
            : base(GenerateMessage(bomReportFileName))
        {
        }

        private static string GenerateMessage(string bomReportFileName)
        {
            // A null name is formatted as an empty string, so building the message does not fail
            // on it.
            return string.Format(Messages.BOMLinkedFileNotFound, bomReportFileName ?? string.Empty);
        }
    }
}
