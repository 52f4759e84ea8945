using System;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс, представляющий обертку над строкой текста
    /// </summary>
    public class TextLineParameterAccessor : MarshalByRefObject
    {
        private readonly String[] _textLines;

        internal TextLineParameterAccessor(String text)
        {
            // Empty lines are dropped, so "a\r\n\r\nb" gives two lines and line 2 is "b". A null
            // text throws here.
            _textLines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Индексатор, принимающий номер строки и возвращающий строку с заданным номером из элемента
        /// или пустой строку, если в объекте с указанным RiId строки с таким индексом нет
        /// </summary>
        /// <param name="line">Индекс строки</param>
        /// <returns>Строка с заданным индексом</returns>
        public String this[Int32 line]
        {
            get
            {
                // Lines are counted from 1. Zero, negative or too-large numbers give an empty
                // string.
                if (line > _textLines.Length || line <= 0)
                {
                    return String.Empty;
                }

                return _textLines[line - 1];
            }
        }

        public override Object InitializeLifetimeService()
        {
            return null;
        }
    }
}
