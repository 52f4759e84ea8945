/*
 * Imports a working page from a file through WorkingPagesGateway and then runs the base action;
 * the file stream is closed once the import returns.
 */
using System.IO;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Действие для импорта (добавления) нового типовой страницы в базу данных.
    /// </summary>
	public class ImportWorkingPageAction : SetupAction
	{
		public ImportWorkingPageAction( string filePath )
		{
			this._filePath = filePath;
		}

        /// <inheritdoc />
        protected override void Run(DatabaseSession session)
        {
            var gateway = new WorkingPagesGateway(session.Database, DefaultSession);

            using (var stream = File.OpenRead(_filePath))
            {
                gateway.Import(stream);
            }

            base.Run(session);
        }

        public override string ToString()
		{
			return "Creating Working Page " + Path.GetFileNameWithoutExtension( this._filePath );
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
