using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Компилирует пользовательскую схему Oracle.
	/// </summary>
	public class CompileOracleSchema : SetupAction
	{
		/// <summary>
		/// Метод выполняет действие на сервере.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			if (session.Database.DatabaseServer != DatabaseServerType.Oracle)
				return;

			// The schema is the upper-cased login name with quotes doubled, because it is inserted
			// into a PL/SQL string literal.
			string schema = session.Database.UserName.ToUpperInvariant().Replace("'", "''");
			// With compile_all => false, only invalid objects are recompiled. The step does
			// nothing on any other server.
			new RawQuery(session.Database, $"BEGIN DBMS_UTILITY.compile_schema(schema => '{schema}', compile_all => false); END;", false).ExecuteNonQuery();
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override bool Visible
		{
			get { return true; }
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override string ActionComment
		{
			get { return Name; }
		}

		/// <summary>
		/// Возвращает или задает имя действия.
		/// </summary>
		public override string Name { get; set; } = ServerResources.Strings.Texts.CompileOracleSchema;
	}
}
