using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Server.Mail
{
    /// <summary>
    /// Implementations decide per message field whether they apply, then extend the reader query
    /// for that field.
    /// </summary>
    public interface IReaderFieldFilter
    {
        /// <summary>
        /// Проверяет совместимость данного поля с данным фильтром.
        /// </summary>
        /// <param name="field">Поле системной таблицы сообщения.</param>
        /// <param name="args">Аргументы.</param>
        /// <returns>Возвращает единицу, если данное поле фильтруется данным фильтром.</returns>
        bool IsSuitable(object field, ReaderFieldFilterArgs args);

        /// <summary>
        /// Добавляет в запрос дополнительные условия связывания, выборки полей и условий фильтрации сообшения.
        /// </summary>
        /// <param name="args">Аргументы фильтра.</param>
        /// <returns>Возвращет единицу, если оператор был создан, иначе нуль.</returns>
        bool AddFilterTerms(ReaderFieldFilterArgs args);
    }
}
