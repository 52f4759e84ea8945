/*
 * Extends variable handler data with the name of a connected process property and free-form
 * additional data, both stored as XML attributes after those of the base classes. Convert rewrites
 * legacy Russian display names of those properties into the current constant names. It uses a
 * table built on first use and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные, содержащие информацию об обработчике, использующем переменную, для присвоения значения,
    /// связанного с каким-либо свойством процесса
    /// </summary>
    [Serializable]
    public class VariableConnectedPropertyHandlerData : VariableHandlerData
    {
        private const string _connectedPropertyString = "ConnectedProperty";
        private const string _additionallDataString = "AdditionallData";

        /// <summary>
        /// Built on first use by ReplaceNames, then reused.
        /// </summary>
        private static Dictionary<string, string> _replaceNames;

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="VariableConnectedPropertyHandlerData"/>.
        /// </summary>
        public VariableConnectedPropertyHandlerData()
        {
        }

        internal VariableConnectedPropertyHandlerData(Variable variable)
            : base(variable)
        {
        }

        /// <summary>
        /// Имя свойства в виде зарегистрированной константы, которое присваивается значение.
        /// </summary>
        [XmlAttribute]
        public string ConnectedProperty
        {
            get;
            set;
        }

        /// <summary>
        /// Дополнительная информация, используемая при присвоении значения для <see cref="ConnectedProperty"/>.
        /// </summary>
        [XmlAttribute]
        public string AdditionallData
        {
            get;
            set;
        }

        /// <summary>
        /// Calls the base first, so the Variable, Type, IsArray and IsChild attributes are written
        /// before this class's two. ReadXml reads attributes by name, so their order does not
        /// affect reading.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);
            writer.WriteAttribute(_connectedPropertyString, ConnectedProperty);
            writer.WriteStringAttribute(_additionallDataString, AdditionallData);
        }

        internal override void ReadXml(XmlReader reader)
        {
            base.ReadXml(reader);
            ConnectedProperty = reader.GetAttribute(_connectedPropertyString);
            AdditionallData = reader.GetAttribute(_additionallDataString);
        }

        /// <summary>
        /// Возвращает словарь старых имен констант.
        /// </summary>
        private static Dictionary<string, string> ReplaceNames
        {
            get
            {
                // Works on a local reference and stores the table in the field only after every
                // entry is added, so the field never holds a partly filled table. Two threads
                // getting here together may each build one, with the same contents.
                Dictionary<string, string> replaceNames = _replaceNames;

                if (replaceNames == null)
                {
                    replaceNames = new Dictionary<string, string>();

                    // Keys are matched exactly with the default string comparer, so a legacy name
                    // that differs in case or spacing is not converted.
                    replaceNames.Add("Момент аннулирования задания", "CancelationTime");
                    replaceNames.Add("Текущее действие процесса", "CurrentActiveAction");
                    replaceNames.Add("Объект", "Object");
                    replaceNames.Add("Объекты", "Objects");
                    replaceNames.Add("Объекты (вспомогательные)", "AppendantObjects");
                    replaceNames.Add("Переменные", "Variables");
                    replaceNames.Add("Переменные (родительская процедура)", "ParentVariables");
                    replaceNames.Add("Переменные (дочерняя процедура)", "ChildVariables");
                    replaceNames.Add("Момент наступления события", "RaiseEventTime");
                    replaceNames.Add("Решение", "Solution");
                    replaceNames.Add("Принятые решения", "Solutions");
                    replaceNames.Add("Условие принятия решения", "SolutionCondition");
                    replaceNames.Add("Целевое состояние", "TargetState");
                    replaceNames.Add("Исполнители", "Executors");
                    replaceNames.Add("Исполнитель", "Executor");
                    replaceNames.Add("Момент принятия решения", "MakeDecisionTime");
                    replaceNames.Add("Комментарий", "Comment");
                    replaceNames.Add("Завершает ли задание", "IsCompleteTask");
                    replaceNames.Add("Процесс", "CurrentProcess");
                    replaceNames.Add("Автор бизнес-процесса", "WorkflowAuthor");
                    replaceNames.Add("Момент принятия задания", "AcceptingTime");

                    _replaceNames = replaceNames;
                }

                return replaceNames;
            }
        }

        /// <summary>
        /// Конвертирует старый XML EventData в актуальное состояние.
        /// </summary>
        internal static void Convert(VariableConnectedPropertyHandlerData info)
        {
            // A null ConnectedProperty makes TryGetValue throw ArgumentNullException, so callers
            // must pass data with the property set. Names not in the table are kept as they are:
            // "Решение" becomes "Solution", and "Solution" stays unchanged.
            if (ReplaceNames.TryGetValue(info.ConnectedProperty, out string result))
            {
                info.ConnectedProperty = result;
            }
        }
    }
}
