namespace SelroLia.DOCs.Model.Plugins.Technology
{
    using System;
    using System.Collections.Generic;

    using Data;
    using RPC.Client;

    /// <summary>
    /// Holds one fit for a nominal size and also offers the same tolerance server lookups as
    /// TechnologyPlugin, each needing an explicit connection.
    /// </summary>
    public class ToleranceModel
    {
        public double BasicSize { get; set; }

        public string EngineeringFit { get; set; }

        public double LowerDeviation { get; set; }

        public double UpperDeviation { get; set; }
        /// <summary>
        /// Grade of the fit; it is kept apart from the letter held in EngineeringFit.
        /// </summary>
        public int Quality { get; set; }

        /// <summary>
        /// Возвращает допустимые буквы полей допусков.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <returns>List(String).</returns>
        public static List<string> GetToleranceLetters(ServerConnection connection)
        {
            // Group 0 is the default when no group is given.
            return GetToleranceLetters(connection, 0);
        }

        /// <summary>
        /// Возвращает допустимые буквы полей допусков.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="group">The group.</param>
        /// <returns>List(String).</returns>
        public static List<string> GetToleranceLetters(ServerConnection connection, int group)
        {
            // The connection is required here, since there is no overload that falls back to a
            // shared connection.
            if (connection == null) throw new ArgumentNullException("connection");

            return connection.Server.GetToleranceLetters(group,  null);
        }

        /// <summary>
        /// Возвращает допустимые номера полей допусков.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <returns>List(int).</returns>
        public static List<int> GetToleranceDigits(ServerConnection connection)
        {
            return GetToleranceDigits(connection, 0);
        }

        /// <summary>
        /// Возвращает допустимые номера полей допусков.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="group">The group.</param>
        /// <returns>List(int).</returns>
        public static List<int> GetToleranceDigits(ServerConnection connection, int group)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            return connection.Server.GetToleranceDigits(group,  null);
        }

        /// <summary>
        /// Получить список номеров полей допусков, соответствующих указанному номинальному размеру и букве поля допуска.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <returns>List(int).</returns>
        public static List<int> GetToleranceDigitsInUse(ServerConnection connection, double dimension, string letter)
        {
            return GetToleranceDigitsInUse(connection, dimension, letter, 0);
        }

        /// <summary>
        /// Получить список номеров полей допусков, соответствующих указанному номинальному размеру и букве поля допуска.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <param name="group">The group.</param>
        /// <returns>List(int).</returns>
        public static List<int> GetToleranceDigitsInUse(ServerConnection connection, double dimension, string letter, int group)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            // Returns the grades that exist for this size and letter, as opposed to every known
            // grade.
            return connection.Server.GetToleranceDigitsInUse(dimension, letter, group, null);
        }

        /// <summary>
        /// Возвращает список значений верхнего и нижнего отклонения.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <param name="digit">Номер поля допуска.</param>
        /// <returns>List(Double).</returns>
        public static List<double> GetTolerance(ServerConnection connection, double dimension, string letter, int digit)
        {
            return GetTolerance(connection, dimension, letter, digit, 0);
        }

        /// <summary>
        /// Возвращает список значений верхнего и нижнего отклонения.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <param name="digit">Номер поля допуска.</param>
        /// <param name="group">The group.</param>
        /// <returns>List(Double).</returns>
        public static List<double> GetTolerance(ServerConnection connection, double dimension, string letter, int digit, int group)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            Tolerance tolerance = connection.Server.GetTolerance(dimension, letter, digit, group, null);
            // Index 0 is the lower deviation and index 1 the upper, the same order as in
            // TechnologyPlugin.
            return new List<double>
                {
                    tolerance.DeviationLow,  tolerance.DeviationHigh
                };
        }
    }
}
