using System;
using System.Data;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс, представляющий обертку над таблицей
    /// </summary>
    public class TextTableParameterAccessor : MarshalByRefObject
    {
        private readonly DataTable _textTable;

        internal TextTableParameterAccessor(DataTable textTable)
        {
            _textTable = textTable;
        }

        /// <summary>
        /// Индексатор, принимающий номер строки и колонки и возвращающий таблицу с указанным
        /// индексом из элемента или пустую строку, если в объекте с заданным RiId его нет
        /// </summary>
        /// <param name="row">Индекс строки</param>
        /// <param name="column">Индекс колонки</param>
        /// <returns>Таблица с заданным индексом</returns>
        public String this[Int32 row, Int32 column]
        {
            get
            {
                // Rows and columns are counted from 1, so [1][1] is the first cell.
                if (row <= 0 || column <= 0)
                {
                    return String.Empty;
                }

                // A null table throws here.
                if (row > _textTable.Rows.Count || column > _textTable.Columns.Count)
                {
                    return String.Empty;
                }

                // A cell that does not hold a string gives null, not its text.
                return _textTable.Rows[row - 1][column - 1] as String;
            }
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
