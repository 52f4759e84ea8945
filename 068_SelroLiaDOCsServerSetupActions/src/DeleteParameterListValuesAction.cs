using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>Действие по удалению строковых параметров справочника.
	/// Внимание! После вызова метода следует вызвать BaseServer.ReloadParameters для всех соединений, чтобы обновить данные в словаре параметров.</summary>
	public class DeleteParameterListValuesAction : SetupAction
	{
		/// <summary>Удаление строковых параметров справочника.</summary>
		/// <param name="dependencyTypeParameter">Параметр, для которого заведен справочник.</param>
		/// <param name="parameterListValueGuids">GUID-ы строковых параметров.</param>
		public DeleteParameterListValuesAction( Guid dependencyTypeParameter, Guid[] parameterListValueGuids )
		{
			_dependencyTypeParameter = dependencyTypeParameter;
			_parameterListValueGuids = parameterListValueGuids;
		}

		protected override void Run( DatabaseSession session )
		{
			// An empty GUID list returns before any gateway is created. A null array would throw
			// here.
			if ( _parameterListValueGuids.Length == 0 )
				return;

			var gateway = new ParametersGateway( Database, DefaultSession );

			// If the dependency parameter is not found, nothing is deleted.
			var info = gateway.TryGetParameter( _dependencyTypeParameter );
			if ( info == null )
				return;

			// Each GUID becomes an update marked Deleted, and they are all saved in one
			// SaveListValues call.
			var updatedValues = _parameterListValueGuids.Select( guid => new UpdatedParameterListValue { Key = guid, Deleted = true } ).ToArray();

			gateway.ListValuesGateway.SaveListValues( info, updatedValues, null );
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteParameterListValuesAction, _dependencyTypeParameter.ToString() ); }
		}

		private readonly Guid[] _parameterListValueGuids;
		private readonly Guid _dependencyTypeParameter;
	}
}
