/*
 * Stores a link filter as class-group settings, turning the Filter into a string and back.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Links
{
    public class LinkFilterSettings : ClassGroupSettings
    {
        #region Константы

        public static readonly Guid SettingsId = new Guid("85366411-9D91-4964-B5E8-1B9B4C95D6DE");

        #endregion

        #region Свойства
        
        public Filter Filter
        {
            get; set;
        }

        #endregion

        #region Методы

        public override string Serialize()
        {
            Filter filter = Filter;
            
            if (filter == null)
            {
                return String.Empty;
            }

            // Switches the filter itself to Guid mode before serializing, so the mode stays set on
            // the Filter object after this call.
            filter.SerializationMode = Configuration.ObjectSerializationMode.Guid;
            return filter.Serialize();
        }

        public override void Deserialize(String data)
        {
            // Null or empty data clears the filter. Otherwise the data is parsed against the
            // settings' Connection, falling back to ServerGateway.Connection when that is null. A
            // null Filter therefore becomes an empty string and comes back as null.
            Filter = String.IsNullOrEmpty(data) ? null : Filter.Deserialize(data, Connection ?? ServerGateway.Connection);
        }

        #endregion
    }
}
