using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects
{
    /// <summary>
    /// Класс, описывающий пользователя DOCS, для которого осуществляется запись лога
    /// </summary>
    [DebuggerDisplay( "UserGuid: {UserGuid}; UserFullName:{UserFullName}" )]
    public sealed class LogUser
    {
        /// <summary>
        /// Guid пользователя
        /// </summary>
        public Guid UserGuid { get; }

        /// <summary>
        /// Полное имя пользователя
        /// </summary>
        public String UserFullName { get; }

        /// <summary>
        /// Both values are stored as given; a null name is kept as null.
        /// </summary>
        public LogUser( Guid userGuid, String userFullName )
        {
            UserGuid = userGuid;
            UserFullName = userFullName;
        }
    }
}
