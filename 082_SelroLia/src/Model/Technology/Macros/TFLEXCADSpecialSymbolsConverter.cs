/*
 * Converts an integer symbol number to a character through a fixed table of number pairs. The
 * static constructor copies the table into a dictionary once. It rejects a repeated source number
 * with InvalidOperationException, which .NET surfaces as a TypeInitializationException. An unknown
 * number either throws or yields a question mark, depending on the caller's flag.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.Model.Technology.Macros
{
    public static class TFLEXCADSpecialSymbolsConverter
    {
        /// <summary>
        /// Each row holds a source number and a target code. The source numbers run from 65 to 127
        /// without gaps, and several rows share the same target.
        /// </summary>
        private static readonly int[,] _symbolPairs =
        {
            { 65, 123 }, { 66, 57420 }, { 67, 125 }, { 68, 126 },
            { 69, 57377 }, { 70, 57423 }, { 71, 57385 }, { 72, 57386 },
            { 73, 57393 }, { 74, 57398 }, { 75, 65532 }, { 76, 57394 },
            { 77, 57392 }, { 78, 57387 }, { 79, 57388 }, { 80, 57390 },
            { 81, 57391 }, { 82, 57389 }, { 83, 57395 }, { 84, 57396 },
            { 85, 57397 }, { 86, 57399 }, { 87, 57400 }, { 88, 57401 },
            { 89, 57402 }, { 90, 57403 }, { 91, 91 }, { 92, 167 },
            { 93, 93 }, { 94, 57372 }, { 95, 95 }, { 96, 61455 },
            { 97, 57405 }, { 98, 57408 }, { 99, 57414 }, { 100, 57415 },
            { 101, 57370 }, { 102, 9675 }, { 103, 57407 }, { 104, 57409 },
            { 105, 57410 }, { 106, 57412 }, { 107, 57411 }, { 108, 57406 },
            { 109, 65532 }, { 110, 65532 }, { 111, 65532 }, { 112, 57421 },
            { 113, 65532 }, { 114, 65532 }, { 115, 57404 }, { 116, 177 },
            { 117, 57366 }, { 118, 57364 }, { 119, 176 }, { 120, 65532 },
            { 121, 65532 }, { 122, 65532 }, { 123, 42 }, { 124, 42 },
            { 125, 65532 }, { 126, 57365 }, { 127, 57371 },
        };

        private static readonly Dictionary<int, int> _convertationMap;

        static TFLEXCADSpecialSymbolsConverter()
        {
            _convertationMap = new Dictionary<int, int>();

            for (int i = 0; i < _symbolPairs.GetLength(0); i++)
                AddToConvertationMap(_symbolPairs[i, 0], _symbolPairs[i, 1]);
        }

        /// <summary>
        /// Only the source number must be unique; the same target may be added under many keys.
        /// </summary>
        private static void AddToConvertationMap(int SELROLIASymbolTypeBNumber, int SELROLIATypeTUNumber)
        {
            if (_convertationMap.ContainsKey(SELROLIASymbolTypeBNumber))
                throw new InvalidOperationException(string.Format("Информация о конвертации символа с номером {0} уже добавлена", SELROLIASymbolTypeBNumber));

            _convertationMap.Add(SELROLIASymbolTypeBNumber, SELROLIATypeTUNumber);
        }

        /// <summary>
        /// throwException defaults to true, so a number outside the table, such as 64 or 128,
        /// throws unless the caller passes false and accepts '?'.
        /// </summary>
        public static char GetSpecialSymbolFromSELROLIASymbolTypeBNumber(int SELROLIASymbolTypeBNumber, bool throwException = true)
        {
            if (!_convertationMap.ContainsKey(SELROLIASymbolTypeBNumber))
            {
                if (throwException)
                    throw new InvalidOperationException("Символ не найден");

                return '?';
            }

            // For example, 65 gives the char with code 123. Convert.ToChar accepts this because
            // every target in the table is within the char range.
            return Convert.ToChar(_convertationMap[SELROLIASymbolTypeBNumber]);
        }
    }
}
