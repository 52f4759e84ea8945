/*
 * Moves class index ids from the ClassIndexes table into Classes.UniqueIndexID and then drops
 * ClassIndexes.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
    using System.Collections.Generic;
    using System.Data;

    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.ChangingData;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Structure;
    using SelroLia.DOCs.DatabaseObjects;
    using SelroLia.DOCs.DatabaseObjects.Cache;
    using static SelroLia.DOCs.DatabaseObjects.Fields;
    using SelroLia.DOCs.ServerResources.Strings;
    
    public class ConvertClassIndexesAction : SetupAction
    {
        private const string _classIndexesTable = "ClassIndexes";
        private const string _indexIdField = "IndexID";
        private const string _classIdField = "ClassID";


        protected override void Run(DatabaseSession session)
        {
            var selectQueryBuilder = SelectQueryBuilder.Create(_classIndexesTable, session.Database)
                .AddField(_indexIdField)
                .AddField(_classIdField);

            var indexAndClassIds = new List<KeyValuePair<int, int>>();

            // All pairs are read into memory, and the reader is closed before any update runs.
            using (var reader = selectQueryBuilder.ExecuteReader())
            {
                while (reader.Read())
                    indexAndClassIds.Add(
                        new KeyValuePair<int, int>(reader.GetInt32(0), reader.GetInt32(1)));
            }

            // Each pair holds the index id as Key and the class id as Value. The UniqueIndexID = 0
            // condition keeps an existing value, so when a class has several rows, the first one
            // processed wins.
            foreach (var group in indexAndClassIds)
            {
                UpdateQueryBuilder
                    .Create(SystemTables.Classes, session.Database)
                    .SetFieldValue(Classes.UniqueIndexID, group.Key)
                    .WithTerm(Classes.PK, "=", group.Value)
                    .WithTerm(Classes.UniqueIndexID, "=", 0)
                    .ExecuteNonQuery();
            }

            // The class cache is cleared so that later reads see the updated index ids.
            GroupClassesCache.Clear();

            // The old table is dropped only after every pair has been copied.
            new DropTableQueryBuilder(_classIndexesTable, session.Database, false, true).ExecuteNonQuery();
        }

        public override bool Visible => false;

        public override string ActionComment => Texts.ConvertClassIndexesAction;
    }
}
