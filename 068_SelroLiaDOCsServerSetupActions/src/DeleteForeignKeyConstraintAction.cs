using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Класс, представляющий действие для удаления Foreign Key. 
	/// </summary>
    public class DeleteForeignKeyConstraintAction : SetupAction
    {
	    private readonly string _tableName;
	    private readonly string _foreignKeyName;


	    /// <summary>
	    /// Создает экземпляр класса <see cref="DeleteForeignKeyConstraintAction"/>.
	    /// </summary>
	    /// <param name="tableName">Имя таблицы.</param>
	    /// <param name="foreignKeyName">Имя Foreign Key.</param>
	    public DeleteForeignKeyConstraintAction(string tableName, string foreignKeyName)
	    {
		    _tableName = tableName;
		    _foreignKeyName = foreignKeyName;
	    }


	    /// <inheritdoc />
	    /// <summary>
	    /// Запускает действие.
	    /// </summary>
	    /// <param name="session">Сессия соединения с БД.</param>
	    protected override void Run(DatabaseSession session)
	    {
		    // Both the table and key names pass through the database naming rules before the drop
		    // statement is built, so callers pass logical names.
		    var foreignKey = Database.Naming.GetConstraintName(_foreignKeyName);

			var query = new DropForeignKeyQueryBuilder(_tableName, foreignKey, Database);
			
			query.ExecuteNonQuery();
	    }

	    /// <inheritdoc />
	    /// <summary>
	    /// Возвращает значение, отображается ли действие.
	    /// </summary>
	    public override bool Visible
	    {
		    get { return false; }
	    }


	    /// <inheritdoc />
	    /// <summary>
	    /// Возвращает комментарий к действию.
	    /// </summary>
	    public override string ActionComment
	    {
		    // The comment shows the logical names as given, not the translated ones.
		    get { return $"Удаление ForeignKey {_foreignKeyName} таблицы {_tableName}."; }
	    }
    }
}
