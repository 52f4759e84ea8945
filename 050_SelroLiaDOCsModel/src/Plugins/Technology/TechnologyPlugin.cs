namespace SelroLia.DOCs.Model.Plugins.Technology
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Data;
    using Model.References;
    using Model.Structure;
    using Resources;
    using RPC.Client;
    using Strings = SelroLia.DOCs.Resources.Strings;
    using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

    /// <summary>
    /// Предоставляет операции с технологическими процессами и операциями.
    /// </summary>
    public static class TechnologyPlugin
    {
        /// <summary>
        /// Class that the process must inherit; checked before any server call, so a wrong object
        /// never reaches renumbering.
        /// </summary>
        private static readonly Guid _structuredTechnologicalProcessType = new Guid("3e93d599-c214-48c8-854f-efe4b475c4d8");
        private static readonly Guid _technologyOperationType = new Guid("f53c9d73-18bb-4c59-a260-61fea65f6ed9");
        /// <summary>
        /// The same number parameter is written back for both operations and steps, so both object
        /// kinds must carry it.
        /// </summary>
        private static readonly Guid _numberParameter = new Guid("814ba811-e651-4d5a-ba7d-29123a4e353a");

        /// <summary>
        /// Обновить номера операций в технологическом процессе согласно заданным параметрам нумерации.
        /// </summary>
        /// <param name="techProcess">Технологический процесс, в котором необходимо обновить номера операций.</param>
        /// <param name="firstNumber">Первый номер, начиная с которого необходимо обновить номера операций, 0 - вся таблица.</param>
        /// <param name="numerationStep">Шаг нумерации (шаг нумерации должен быть кратен 1).</param>
        /// <param name="numberLength">Длина поля номера. 0 - автоматическое установление длины по последнему номеру.</param>
        /// <returns>Список операций в двухстрочном ТП, изменивших свой номер.</returns>
        public static List<ReferenceObject> UpdateOperationNumbers(ReferenceObject techProcess, int firstNumber, int numerationStep, int numberLength = 0)
        {
            if (techProcess == null)
                throw new ArgumentNullException("techProcess");

            // IsInherit accepts the type itself or any subclass, so derived process classes pass
            // this check.
            if (!techProcess.Class.IsInherit(_structuredTechnologicalProcessType))
                throw new ArgumentException(String.Format(Strings.Messages.ObjectIsNotSturcturedTPError, techProcess), "techProcess");

            if (firstNumber < 0)
                throw new ArgumentOutOfRangeException(nameof(firstNumber), Strings.Messages.StartNumberIsNegativeError);

            if (numerationStep < 1)
                throw new ArgumentOutOfRangeException(nameof(numerationStep), Strings.Messages.ZeroOrNegativeNumerationStepError);

            // Only the upper bound is checked; zero asks the server to size the field from the
            // last number, and a negative length is passed through unchanged.
            if (numberLength > 10)
                throw new ArgumentOutOfRangeException(nameof(numberLength), Strings.Messages.NumberLengthGreaterThen10DigitsError);

            Reference reference = techProcess.Reference;

            // Renumbering happens on the server in one call; the reply lists only objects whose
            // number changed, as pairs of id and new number text.
            List<KeyValuePair<int, string>> updatedObjects = reference.Connection.Server.UpdateTechnologyOperationNumbers(new List<int>(1) { techProcess.Id }, firstNumber,
                numerationStep, numberLength, null);

            // Brings the local objects in line with the numbers the server has already saved, so
            // callers see them without reloading.
            return UpdateNumbers(reference, _numberParameter, updatedObjects);
        }

        /// <summary>
        /// Обновить номера операций в технологических процессах согласно заданным параметрам нумерации.
        /// </summary>
        /// <param name="techProcesses">Технологические процессы, в которых необходимо обновить номера операций.</param>
        /// <param name="firstNumber">Первый номер, начиная с которого необходимо обновить номера операций, 0 - вся таблица.</param>
        /// <param name="numerationStep">Шаг нумерации (шаг нумерации должен быть кратен 1).</param>
        /// <param name="numberLength">Длина поля номера. 0 - автоматическое установление длины по последнему номеру.</param>
        /// <returns>Список операций в техпроцессах, изменивших свой номер.</returns>
        public static List<ReferenceObject> UpdateOperationNumbers(IReadOnlyCollection<ReferenceObject> techProcesses, int firstNumber, int numerationStep, int numberLength = 0)
        {
            if (techProcesses == null)
                throw new ArgumentNullException("techProcesses");

            // An empty collection returns an empty list without validating the numbering arguments
            // or contacting the server.
            if (techProcesses.Count == 0)
                return new List<ReferenceObject>();

            List<int> processIds = new List<int>(techProcesses.Count);
            foreach (ReferenceObject techProcess in techProcesses)
            {
                // Every element is checked before anything is sent, so one null or wrong-class
                // item aborts the whole batch with nothing renumbered.
                if (techProcess == null)
                    throw new ArgumentNullException("techProcess");

                if (!techProcess.Class.IsInherit(_structuredTechnologicalProcessType))
                    throw new ArgumentException(String.Format(Strings.Messages.ObjectIsNotSturcturedTPError, techProcess), "techProcess");

                processIds.Add(techProcess.Id);
            }

            // Numbering arguments are checked only after the elements, so a bad element is
            // reported ahead of a bad step or length.
            if (firstNumber < 0)
                throw new ArgumentOutOfRangeException(nameof(firstNumber), Strings.Messages.StartNumberIsNegativeError);

            if (numerationStep < 1)
                throw new ArgumentOutOfRangeException(nameof(numerationStep), Strings.Messages.ZeroOrNegativeNumerationStepError);

            if (numberLength > 10)
                throw new ArgumentOutOfRangeException(nameof(numberLength), Strings.Messages.NumberLengthGreaterThen10DigitsError);

            // The reference and connection of the first process are used for the whole batch, so
            // all processes are expected to share one reference.
            Reference reference = techProcesses.First().Reference;

            List<KeyValuePair<int, string>> updatedObjects = reference.Connection.Server.UpdateTechnologyOperationNumbers(processIds, firstNumber,
                numerationStep, numberLength, null);

            return UpdateNumbers(reference, _numberParameter, updatedObjects);
        }

        /// <summary>
        /// Обновить номера переходов в технологической операции согласно заданным параметрам нумерации.
        /// </summary>
        /// <param name="techOperation">Технологическая операция, в которой необходимо обновить номера переходов.</param>
        /// <param name="firstNumber">Первый номер, начиная с которого необходимо обновить номера переходов, 0 - вся таблица.</param>
        /// <param name="numerationStep">Шаг нумерации (шаг нумерации должен быть кратен 1).</param>
        /// <param name="numberLength">Длина поля номера. 0 - автоматическое установление длины по последнему номеру.</param>
        /// <returns>Список переходов в техпроцессе, изменивших свой номер.</returns>
        public static List<ReferenceObject> UpdateStepNumbers(ReferenceObject techOperation, int firstNumber, int numerationStep, int numberLength = 0)
        {
            if (techOperation == null)
                throw new ArgumentNullException("techOperation");

            // Steps are renumbered only inside operations, so the argument must be of the
            // operation class, not the process class.
            if (!techOperation.Class.IsInherit(_technologyOperationType))
                throw new ArgumentException(String.Format(Strings.Messages.ObjectIsNotSturcturedTPOperationError, techOperation), "techOperation");

            if (firstNumber < 0)
                throw new ArgumentOutOfRangeException(nameof(firstNumber), Strings.Messages.StartNumberIsNegativeError);

            if (numerationStep < 1)
                throw new ArgumentOutOfRangeException(nameof(numerationStep), Strings.Messages.ZeroOrNegativeNumerationStepError);

            if (numberLength > 10)
                throw new ArgumentOutOfRangeException(nameof(numberLength), Strings.Messages.NumberLengthGreaterThen10DigitsError);

            Reference reference = techOperation.Reference;

            List<KeyValuePair<int, string>> updatedObjects = reference.Connection.Server.UpdateTechnologyStepNumbers(new List<int>(1) { techOperation.Id }, firstNumber,
                numerationStep, numberLength, null);

            return UpdateNumbers(reference, _numberParameter, updatedObjects);
        }

        /// <summary>
        /// Обновить номера переходов в технологических операциях согласно заданным параметрам нумерации.
        /// </summary>
        /// <param name="techOperations">Технологические операции, в которой необходимо обновить номера переходов.</param>
        /// <param name="firstNumber">Первый номер, начиная с которого необходимо обновить номера переходов, 0 - вся таблица.</param>
        /// <param name="numerationStep">Шаг нумерации (шаг нумерации должен быть кратен 1).</param>
        /// <param name="numberLength">Длина поля номера. 0 - автоматическое установление длины по последнему номеру.</param>
        /// <returns>Список переходов в техпроцессе, изменивших свой номер.</returns>
        public static List<ReferenceObject> UpdateStepNumbers(IReadOnlyCollection<ReferenceObject> techOperations, int firstNumber, int numerationStep, int numberLength = 0)
        {
            if (techOperations == null)
                throw new ArgumentNullException("techOperations");

            if (techOperations.Count == 0)
                return new List<ReferenceObject>();

            // Ids are collected in input order and sent in a single server call; duplicates are
            // passed on as given.
            List<int> operations = new List<int>(techOperations.Count);
            foreach (ReferenceObject techOperation in techOperations)
            {
                if (techOperation == null)
                    throw new ArgumentNullException("techOperation");

                if (!techOperation.Class.IsInherit(_technologyOperationType))
                    throw new ArgumentException(String.Format(Strings.Messages.ObjectIsNotSturcturedTPOperationError, techOperation), "techOperation");

                operations.Add(techOperation.Id);
            }

            if (firstNumber < 0)
                throw new ArgumentOutOfRangeException(nameof(firstNumber), Strings.Messages.StartNumberIsNegativeError);

            if (numerationStep < 1)
                throw new ArgumentOutOfRangeException(nameof(numerationStep), Strings.Messages.ZeroOrNegativeNumerationStepError);

            if (numberLength > 10)
                throw new ArgumentOutOfRangeException(nameof(numberLength), Strings.Messages.NumberLengthGreaterThen10DigitsError);

            // All operations are assumed to belong to the reference of the first one, which also
            // supplies the server connection.
            Reference reference = techOperations.First().Reference;

            List<KeyValuePair<int, string>> updatedObjects = reference.Connection.Server.UpdateTechnologyStepNumbers(operations, firstNumber,
                numerationStep, numberLength, null);

            return UpdateNumbers(reference, _numberParameter, updatedObjects);
        }

        /// <summary>
        /// Applies the server's new numbers to local objects and returns those that were found, in
        /// server order.
        /// </summary>
        private static List<ReferenceObject> UpdateNumbers(Reference reference, Guid numberParameterGuid, List<KeyValuePair<int, string>> updatedObjects)
        {
            // The parameter is looked up by Guid among the one-to-one parameters of the reference;
            // its Id is what UpdateParameter needs.
            ParameterInfo numberParameter = ((GuidDomainObjectCollection<ParameterInfo>)reference.ParameterGroup.OneToOneParameters).Find(numberParameterGuid);

            List<ReferenceObject> updatedReferenceObjects = new List<ReferenceObject>(updatedObjects.Count);
            if (updatedObjects.Count > 0)
            {
                int[] ids = new int[updatedObjects.Count];
                for (int i = 0; i < updatedObjects.Count; i++)
                    ids[i] = updatedObjects[i].Key;

                // Loads all changed objects in one request instead of one per id; ToDictionary
                // throws if the same id comes back twice.
                Dictionary<int, ReferenceObject> dict = reference.Find(ids, null).ToDictionary(ro => ro.Id);

                foreach (KeyValuePair<int, string> pair in updatedObjects)
                {
                    ReferenceObject updatedRO;
                    // Ids that Find does not return are skipped, so the result can be shorter than
                    // the server's list.
                    if (dict.TryGetValue(pair.Key, out updatedRO))
                    {
                        // Changes only the local value; the server has already stored the new
                        // number during renumbering.
                        updatedRO.ParameterValues.UpdateParameter(numberParameter.Id, (DynamicData)pair.Value);
                        updatedReferenceObjects.Add(updatedRO);
                    }
                }
            }

            return updatedReferenceObjects;
        }

        /// <summary>
        /// Возвращает допустимые буквы полей допусков.
        /// </summary>
        /// <returns>List(String).</returns>
        [Obsolete("Not supported")]
        public static List<string> GetToleranceLetters()
        {
            return GetToleranceLetters(ServerGateway.Connection);
        }

        /// <summary>
        /// Возвращает допустимые буквы полей допусков.
        /// </summary>
        /// <param name="connection">Текущее соединение с сервером.</param>
        /// <returns>List(String).</returns>
        public static List<string> GetToleranceLetters(ServerConnection connection)
        {
            // Group 0 is the default used by every overload that takes no group.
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
            if (connection == null) throw new ArgumentNullException("connection");

            // The group value is passed to the server as given, without range checks.
            return connection.Server.GetToleranceLetters(group, null);
        }

        /// <summary>
        /// Возвращает допустимые номера полей допусков.
        /// </summary>
        /// <returns>List(int).</returns>
        [Obsolete("Not supported")]
        public static List<int> GetToleranceDigits()
        {
            return GetToleranceDigits(ServerGateway.Connection);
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

            return connection.Server.GetToleranceDigits(group, null);
        }

        /// <summary>
        /// Получить список номеров полей допусков, соответствующих указанному номинальному размеру и букве поля допуска.
        /// </summary>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <returns>List(int).</returns>
        [Obsolete("Not supported")]
        public static List<int> GetToleranceDigitsInUse(double dimension, string letter)
        {
            return GetToleranceDigitsInUse(ServerGateway.Connection, dimension, letter);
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

            return connection.Server.GetToleranceDigitsInUse(dimension, letter, group, null);
        }

        /// <summary>
        /// Возвращает список значений верхнего и нижнего отклонения.
        /// </summary>
        /// <param name="dimension">Номинальный размер.</param>
        /// <param name="letter">Буква поля допуска.</param>
        /// <param name="digit">Номер поля допуска.</param>
        /// <param name="group">The group.</param>
        /// <returns>List(Double).</returns>
        [Obsolete("Not supported")]
        public static List<double> GetTolerance(double dimension, string letter, int digit, int group)
        {
            return GetTolerance(ServerGateway.Connection, dimension, letter, digit, group);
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
            if (connection == null)
                throw new ArgumentNullException("connection");

            // The server returns one deviation pair for the nominal size, letter and grade.
            Tolerance tolerance = connection.Server.GetTolerance(dimension, letter, digit, group, null);
            // The order is fixed: index 0 holds the lower deviation and index 1 the upper one.
            return new List<double>(2)
                {
                    tolerance.DeviationLow, tolerance.DeviationHigh
                };
        }
    }
}
