using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class RepositoryQueriesExecutor
	{
		/// <summary>
		/// Выполняет скрипт из файла.
		/// </summary>
		/// <param name="database">База данных на которой выполняется скрипт.</param>
		/// <param name="scriptName">Относительный путь скрипта по отношению к пространству имен SelroLia.DOCs.DatabaseObjects.</param>
		/// <param name="validatorMode">Критерии валидации скрипта.</param>
		/// <param name="customVariables">Пользовательские переменные для преобразования.</param>
		/// <param name="formatArgs">Ассоциативный массив аргументов в формате &lt;ключ, значение&gt;.</param>
		public static void Perform(DatabaseGateway database, string scriptName, SqlValidatorMode validatorMode, Dictionary<string, object> customVariables, params object[] formatArgs)
		{
			// The command timeout is raised for the duration of the script and restored when the
			// block is disposed.
			using (new FixValue<int>(database, nameof(database.CommandTimeout), Timeouts.LongSetupOperationTimeout, true))
			{
				string query = RepositoryQueries.GetQuery(database, scriptName, validatorMode, formatArgs);
				// A second preprocessing pass applies customVariables, since GetQuery already ran
				// one without them.
				string preprocessedScript = database.Preprocessor.PreprocessSql(query, customVariables);
				new RawQuery(database, preprocessedScript).ExecuteNonQuery();
			}
		}
	}
}
