/*
 * Collects every link of one object for logging. ReadLinkedObjects loads the parameter group tree
 * of the referenced group and finds its root. It hands each link group to a reader picked by link
 * type: the four standard types go to StandartLinkedObjectsReader, and ManyReferences goes to
 * AnyReferencesLinkedObjectsReader. Each reader returns one LogLink, and null results are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
	internal sealed class LinkedObjectsReader
	{
		private readonly ClientSessionData _clientSession;

		private static readonly Logger Logger = NLogHelper.Log;


		public LinkedObjectsReader(ClientSessionData clientSession )
		{
			_clientSession = clientSession;
		} 

		public List<LogLink> ReadLinkedObjects ( LinkedObjectsReadParameters loadParams )
		{
			var result = new List<LogLink>(0);
			// Two gateways are used: the transactional one runs the link and object queries, and
			// the non-transactional one backs the parameter group metadata reads.
			using ( var dbGateway = DatabaseGateway.CreateDefaultGateway ( isNeedTransaction:true ) )
			using ( var dbGatewayInner = DatabaseGateway.CreateDefaultGateway ( isNeedTransaction: false ) )
			{
				ParameterGroupsGateway parameterGroupsGatewayReadOnly = new ParameterGroupsGateway ( dbGatewayInner, _clientSession );
				ParameterGroupCollection parameterGroups = parameterGroupsGatewayReadOnly.GetParameterGroupTree ( loadParams.ReferenceId, ParameterGroupsGateway.IncludeSlaveLinks.All, false );
				// Single throws unless exactly one group in the tree has MasterGroupId 0; that
				// root is passed to the standard reader.
				var masterGroup = parameterGroups.Single ( pg => pg.MasterGroupId == 0 );
				foreach ( var parameterLink in parameterGroups.Where ( p => p.IsLink ).ToList ( ) )
				{
					var logLink = ReadParameterGroupLinkedObjects ( dbGateway, parameterGroupsGatewayReadOnly, loadParams, masterGroup, parameterLink );
					if ( logLink != null )
						result.Add ( logLink );

				}
			}
			return result;
		}

		private LogLink ReadParameterGroupLinkedObjects ( DatabaseGateway dbGateway, ParameterGroupsGateway parameterGroupsGateway, LinkedObjectsReadParameters loadParams, ParameterGroup masterGroup, ParameterGroup linkParameter )
		{
			switch ( linkParameter.LinkType )
			{
				case LinkType.OneToMany:
				case LinkType.ManyToOne:
				case LinkType.ManyToMany:
				case LinkType.OneToOne:
					// A standard link whose master or slave group id is 0 is logged as a warning
					// and yields null, so it is left out of the result instead of being queried.
					if ( linkParameter.MasterGroupId == 0 || linkParameter.SlaveGroupId == 0 )
					{
						string message = $"Попытка чтения данных связи на удаленный справочник. Id: {linkParameter.Key.Id}; Name: {linkParameter.Caption}; Table:{linkParameter.TableName}; MasterGroupId: {linkParameter.GetMasterGroupId()}; SlaveGroupId: {linkParameter.GetSlaveGroupId()}";
						Logger.Warn ( message );
						return null;
					}
					var standartLinkedObjectsReader = new StandartLinkedObjectsReader(dbGateway, parameterGroupsGateway)
						;
					return standartLinkedObjectsReader.GetLinkedObjects(loadParams, masterGroup, linkParameter);
				case LinkType.ManyReferences:
				var anyReferencesLinkedObjectsReader = new AnyReferencesLinkedObjectsReader(dbGateway, parameterGroupsGateway)
					;
					return anyReferencesLinkedObjectsReader.GetLinkedObjects(loadParams, linkParameter);
				// Any other link type throws NotSupportedException, which ends the whole read.
				default:
					throw new NotSupportedException ( $"{nameof ( linkParameter.LinkType )} = {linkParameter.LinkType}" );
			}
		}

	}
}
