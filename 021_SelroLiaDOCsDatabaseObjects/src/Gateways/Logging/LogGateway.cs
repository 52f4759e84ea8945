using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Logging
{
    /// <summary>
    /// Сервис операций с журналом событий.
    /// </summary>
    public abstract class LogGateway : Gateway
    {
	    /// <summary>
	    /// Возвращает значения полей <see cref="LogInfo"/> по его идентификатору.
	    /// </summary>
	    /// <param name="fieldName">Имя интересующего поля</param>
	    public abstract DynamicData GetLogFieldValue(long id, String fieldName);

	    /// <summary>
	    /// Derived services are built from a database gateway and a client session.
	    /// </summary>
	    protected LogGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
	    {
	    }

	    /// <summary>
	    /// Or from an existing gateway, which is passed unchanged to the base.
	    /// </summary>
	    protected LogGateway(Gateway gateway) : base(gateway)
	    {
	    }
    }
}
