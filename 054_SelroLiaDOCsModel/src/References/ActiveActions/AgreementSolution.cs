/*
 * Describes an agreement decision by its Guid, a condition type and a poll count. All three are
 * stored as XML attributes. DefaultValue(0) lets XmlSerializer leave out zero values.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    [Serializable]
    public class AgreementSolution
    {
        #region Свойства

        [XmlAttribute]
        public Guid SolutionGuid { get; set; }

        [XmlAttribute]
        [DefaultValue( 0 )]
        public int ConditionType { get; set; }

        [XmlAttribute]
        [DefaultValue( 0 )]
        public int PollCount { get; set; }

        #endregion

        #region Конструкторы

        public AgreementSolution()
        {
        }

        #endregion

        #region Методы

        /// <summary>
        /// The copy carries over SolutionGuid and ConditionType only, so PollCount starts at zero.
        /// </summary>
        public AgreementSolution CopyNew()
        {
            return new AgreementSolution
            {
                SolutionGuid = SolutionGuid,
                ConditionType = ConditionType,
            };
        }

        #endregion
    }
}
