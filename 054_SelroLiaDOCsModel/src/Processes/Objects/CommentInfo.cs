/*
 * Serializable comment record holding author GUID, text and visibility as XML attributes, with
 * factories that build a one-element array from a user or user GUID and a filter that drops
 * incomplete comments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    [Serializable]
    public class CommentInfo
    {
        #region Конструкторы

        /// <summary>
        /// Visible starts true to agree with DefaultValue(true), so a deserialized comment whose
        /// XML omits the attribute stays visible.
        /// </summary>
        public CommentInfo()
        {
            Visible = true;
        }

        public CommentInfo( Guid userGuid, string text, bool visible = true )
        {
            UserGuid = userGuid;
            Text = text;
            Visible = visible;
        }

        #endregion

        #region Свойства открытые

        [System.Xml.Serialization.XmlAttribute]
        public Guid UserGuid { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Text { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        [DefaultValue( true )]
        public bool Visible { get; set; }

        #endregion

        #region Методы открытые статические

        /// <summary>
        /// A null user throws; null or empty text yields null rather than an empty array, so
        /// callers must handle null.
        /// </summary>
        public static CommentInfo[] Make( User user, string text, bool visible = true )
        {
            if ( user == null )
                throw new ArgumentNullException( nameof( user ) );

            if ( string.IsNullOrEmpty( text ) )
                return null;

            return Make( user.Guid, text, visible );
        }

        public static CommentInfo[] Make( Guid userGuid, string text, bool visible = true )
        {
            // An empty GUID is rejected, with ArgumentNullException, before the text is checked.
            if ( userGuid == Guid.Empty )
                throw new ArgumentNullException( nameof( userGuid ) );

            if ( string.IsNullOrEmpty( text ) )
                return null;

            CommentInfo comment = new CommentInfo( userGuid, text, visible );
            return new[] { comment };
        }

        /// <summary>
        /// Null input gives null; otherwise only non-null comments with a non-empty author GUID and
        /// non-empty text remain, e.g. three entries, one with Guid.Empty, give an array of two.
        /// </summary>
        public static CommentInfo[] Check( IReadOnlyCollection<CommentInfo> comments )
        {
            return comments?
                .Where( c => c != null && c.UserGuid != Guid.Empty && !string.IsNullOrEmpty( c.Text ) )
                .ToArray();
        }

        #endregion
    }
}
