/*
 * Moves link rows into the UsingInStructures system table through a single INSERT ... SELECT, and
 * only when both that table and the UsingInStructuresLink table exist. The action reports itself
 * as not visible and runs no other query.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
  public class ConvertNomenclatureStructureTypesAction : SetupAction
  {
    protected override void Run(DatabaseSession session)
    {
      const string usingInStructuresLinkTableName = "UsingInStructuresLink";

      if (!TableExistCache.Instance.CheckTableExists(Database, usingInStructuresLinkTableName)
         || !TableExistCache.Instance.CheckTableExists(Database, SystemTables.UsingInStructures))
      {
        return;
      }

      var insertSelect = InsertSelectQueryBuilder
        .Create(Table(SystemTables.UsingInStructures), Table(usingInStructuresLinkTableName), Database)
        .AddInsertField(Field("ReferenceId"))
        .AddInsertField(Field("ObjectId"))
      ;

      // Select columns pair with insert fields by position, as in SQL INSERT ... SELECT:
      // ReferenceObjectId fills ReferenceId and LinkedObjectId fills ObjectId, so this AddField
      // order must match the AddInsertField order above.
      insertSelect.Select.AddField("ReferenceObjectId");
      insertSelect.Select.AddField("LinkedObjectId");

      insertSelect.ExecuteNonQuery();
    }

    public override bool Visible { get {return false; } }

    public override string ActionComment => Texts.ConvertNomenclatureStructureTypesAction;
  }
}
