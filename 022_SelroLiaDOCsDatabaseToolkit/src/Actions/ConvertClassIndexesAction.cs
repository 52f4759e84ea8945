/*
 * Moves the codes kept in the ClassIndexes table into the Code field of Classes, then deletes that
 * table. All rows are read into memory first, so the reader is closed before any updates run. Each
 * pair then becomes one update.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    /// <summary>
    /// Конвертация ClassIndexes для системного поля "Код"
    /// </summary>
    public class ConvertClassIndexesAction : SetupAction
    {
        private const string ClassIndexesTable = "ClassIndexes";
        private const string IndexIdField = "IndexID";
        private const string ClassIdField = "ClassID";

        public ConvertClassIndexesAction()
            : base()
        {
        }

        protected override void Run(DatabaseSession session)
        {
            var selectQuery = SelectQueryBuilder.Create(ClassIndexesTable, session.Database)
                .AddField(IndexIdField)
                .AddField(ClassIdField);

            var classIndexes = new List<KeyValuePair<int, int>>();

            using (var dr = selectQuery.ExecuteReader())
            {
                while (dr.Read())
                {
                    // The key holds IndexID, used as the new code, and the value holds ClassID,
                    // which identifies the class to update.
                    classIndexes.Add(new KeyValuePair<int, int>(dr.GetInt32(0), dr.GetInt32(1)));
                }
            }

            foreach (var classIndex in classIndexes)
            {
                var updateQuery = UpdateQueryBuilder.Create(SystemTables.Classes, session.Database)
                    .SetFieldValue(Classes.Code, classIndex.Key)
                    .WithTerm(Classes.ClassID, "=", classIndex.Value)
                    .WithTerm(Classes.Code, "=", 0);
                updateQuery.ExecuteNonQuery();
            }
            
            // Deletion comes after every update, so the source data is still there if an update
            // fails.
            var deleteQuery = new DeleteTableQueryBuilder(ClassIndexesTable, session.Database);
            deleteQuery.ExecuteNonQuery();
        }

        public override bool Visible => false;
    }
}
