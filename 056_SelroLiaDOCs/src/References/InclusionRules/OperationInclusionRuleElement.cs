/*
 * An operation inclusion rule with an optional sort parameter. The parameter is written to XML as
 * a "SortParameter" attribute holding its Guid. On reading, the Guid is looked up among the
 * one-to-one parameters of the group returned by GetSourceGroup.
 */
using System;
using System.Xml;

namespace SelroLia.DOCs.References.InclusionRules
{
    using Model;
    using Model.Structure;

    /// <summary>
    /// Представляет правило включения операций с параметром сортировки.
    /// </summary>
    internal class OperationInclusionRuleElement: InclusionRuleElement
    {
        public OperationInclusionRuleElement( InclusionRuleElementsCollection owner ) : base( owner )
        { }

        public ParameterInfo SortParameter
        {
            get;
            set;
        }

        #region IXmlSerializable

        /// <summary>
        /// Вынесена отдельная логика парсинга для данного типа правила
        /// </summary>
        protected override void ReadXml( XmlReader reader )
        {
            // SortParameter stays as it was if the attribute is missing or empty, the text is not
            // a Guid, or there is no source group.
            string sp = reader.GetAttribute( "SortParameter" );
            if ( !string.IsNullOrEmpty( sp ) )
            {
                Guid spguid;
                var group = this.GetSourceGroup();
                if ( Guid.TryParse( sp, out spguid ) && group != null )
                {
                    this.SortParameter = group.OneToOneParameters.Find( spguid );
                }
            }

        }

        /// <summary>
        /// A null SortParameter produces no attribute at all, which ReadXml handles through its
        /// empty-attribute branch.
        /// </summary>
        protected override void WriteXml( XmlWriter writer )
        {
            if ( this.SortParameter != null )
                writer.WriteAttributeString( "SortParameter", this.SortParameter.Guid.ToString() );
        }
        #endregion
    }
}
