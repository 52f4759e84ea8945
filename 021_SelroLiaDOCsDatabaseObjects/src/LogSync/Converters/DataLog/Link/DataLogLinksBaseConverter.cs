/*
 * Shared base for link converters whose results carry link parameters. It adds one static helper
 * that turns logged parameter values into a list of Parameter, using the inherited per-value
 * conversion.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Link
{
	internal abstract class DataLogLinksBaseConverter:DataLogBaseConverter
	{
		#region Instance .ctor

		protected DataLogLinksBaseConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Protected static methods

		/// <summary>
		/// Output keeps the input order, one Parameter per logged value, and the list is sized to
		/// the input count up front. An empty collection gives an empty list.
		/// </summary>
		protected static List<Parameter> ConvertLinkParameters( IReadOnlyCollection<LogParameterValueXML> logParameters )
		{
			List<Parameter> parameters = new List<Parameter>( logParameters.Count );

			foreach ( LogParameterValueXML logParameter in logParameters )
			{
				Parameter parameter = ConvertParameterData( logParameter );

				parameters.Add( parameter );
			}

			return parameters;
		}

		#endregion
	}
}
