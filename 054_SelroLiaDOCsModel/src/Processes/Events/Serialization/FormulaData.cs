using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные выражения формулы.
    /// </summary>
    [Serializable]
    public sealed class FormulaData
    {
        private const string _formulaString = "Formula";

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="FormulaData"/>.
        /// </summary>
        public FormulaData()
        {
        }

        /// <summary>
        /// Формула, которую рассчитывает обработчик.
        /// </summary>
        [XmlAttribute]
        public string Formula
        {
            get;
            set;
        }

        internal void WriteXml(XmlWriter writer)
        {
            // WriteStringAttribute comes from SelroLia.DOCs.Common, and its behaviour for a null
            // Formula is defined there.
            writer.WriteStringAttribute(_formulaString, Formula);
        }

        internal void ReadXml(XmlReader reader)
        {
            // A missing attribute gives a null Formula.
            Formula = reader.GetAttribute(_formulaString);
        }
    }
}
