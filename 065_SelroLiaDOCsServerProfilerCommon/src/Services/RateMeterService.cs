/*
 * Counts completed requests in a ring of ten one-second slots, keyed by start second modulo ten,
 * and reports their average per slot as the rate. OnRequestCompleted clears any slots skipped
 * since the previous request and then counts the new one. GetCurrentRate only reads the array.
 * Both methods share _measures, and _previousSecond and _currentMinute carry state between calls.
 */
using System;
using System.Linq;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.ServerProfiler.Common.Services
{
    /// <summary>
    /// Сервис, вычисляющий RPS (Requests Per Second)
    /// </summary>
    public class RateMeterService
    {
        private const int _windowSize = 10;

        /// <summary>
        /// Request counts per slot, indexed by start second modulo the window size.
        /// </summary>
        private int[] _measures = new int[_windowSize];
        private int _previousSecond = 0;
        private int _currentMinute = 0;

        /// <summary>
        /// Получить текущий RPS
        /// </summary>
        /// <returns>Текущий RPS</returns>
        public double GetCurrentRate()
        {
            // Uncleared stale slots are included in the sum, e.g. counts totalling 25 give 2.5.
            return (_measures.Sum()) / (double) _windowSize;
        }

        /// <summary>
        /// Вызывается при завершении запроса
        /// </summary>
        /// <param name="requestInfo">Данные о запросе</param>
        public void OnRequestCompleted(ServerRequestInfo requestInfo)
        {
            // Only the minute field is compared, so a change from minute 59 to 0 gives -59 and
            // falls to the default branch.
            int minutesDiff = (requestInfo.StartTime.Minute - _currentMinute);
            // Second 47 maps to slot 7.
            int currentSecond = requestInfo.StartTime.Second % _windowSize;

            switch (minutesDiff)
            {
                // Запрос пришел в текущую минуту
                case 0:
                    if (currentSecond != _previousSecond)
                    {
                        // Сбрасываем промежуток [_measures[_previousSecond+1] .. _measures[currentSecond]]
                        if (currentSecond > _previousSecond)
                        {
                            // With previous 3 and current 6, this clears slots 4, 5 and 6, so slot
                            // 6 then counts from zero.
                            Array.Clear(_measures, _previousSecond + 1, currentSecond - _previousSecond);
                        }
                        else
                        {
                            // Wraps past the end: with previous 8 and current 2, this clears slot
                            // 9, then slots 0 to 2.
                            Array.Clear(_measures, _previousSecond + 1, _measures.Length - _previousSecond - 1);
                            Array.Clear(_measures, 0, currentSecond + 1);
                        }
                    }
                    _measures[currentSecond]++;
                    break;
                // Запрос пришел в следующую минуту
                case 1:
                    // Сбрасываем [_measures[_previousSecond] .. конец массива]
                    Array.Clear(_measures, _previousSecond, _measures.Length - _previousSecond);
                    // Сбрасываем [_measures[0] .. _measures[currentSecond]]
                    Array.Clear(_measures, 0, currentSecond + 1);
                    _currentMinute = requestInfo.StartTime.Minute;
                    // Set to 1 because the slot was just cleared; unlike case 0, the previous slot
                    // is cleared too.
                    _measures[currentSecond] = 1;
                    break;
                // минуты расходятся
                default:
                    _currentMinute = requestInfo.StartTime.Minute;
                    // All counts restart from zero, and this request is not counted.
                    _measures = new int[_windowSize];
                    break;
            }

            // Marks where the next call's clearing range starts.
            _previousSecond = currentSecond;
        }
    }
}
