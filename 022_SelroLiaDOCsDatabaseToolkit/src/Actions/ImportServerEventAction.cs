using System.IO;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ImportServerEventAction : SetupAction
	{
		public ImportServerEventAction( string filePath )
		{
			this._filePath = filePath;
		}

		protected override void Run( DatabaseSession session )
		{
			// Метод импорта работает с различными типами баз (PostgeSQL, MSSQL, Oracle) поэтому нет необходимости в проверке.
			// Если таблица отсутствует, либо база не поддерживает срверные задания, то данное действие будет пропущено.

			if ( !File.Exists( this._filePath ) )
			{
				return;
			}

			ServerTasksGateway gateway = new ServerTasksGateway( session.Database, this.DefaultSession );

			byte[] data = File.ReadAllBytes( this._filePath );

			// The whole file is passed to the gateway as raw bytes.
			gateway.ImportEventHandlers( new MemoryStream( data ) );

			base.Run( session );
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		private string _filePath;
	}
}
