/*
 * Reads pages of file history rows, each holding a file path, a client view name and a timestamp,
 * into one reusable three-column dynamic data set. BuildSelectQuery joins the history table to the
 * file reference under an alias, limited to current versions, and to client views, then filters by
 * file ids and a date range. CreateCollection clears the set and opens a change batch, ReadRow
 * appends one row per record, and ReadPage closes the batch after the base read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public class FileHistoryReader : PageReader<DynamicDataSet>
    {
        private readonly FileHistoryLoadSettings _loadSettings;

        private readonly FileReferenceGateway _fileReferenceGateway;

        /// <summary>
        /// One data set serves every page: each CreateCollection call clears it, so a set returned
        /// for one page is overwritten by the next.
        /// </summary>
        private readonly DynamicDataSet _dataSet;
        private readonly DynamicDataTable _table;
        private readonly StringDynamicDataColumn _fileColumn;
        private readonly StringDynamicDataColumn _clientViewColumn;
        private readonly DateTimeDynamicDataColumn _timestampColumn;

        public FileHistoryReader(FileHistoryLoadSettings loadSettings, FileReferenceGateway fileReferenceGateway) : base(fileReferenceGateway.Database, fileReferenceGateway.Session)
        {
            _fileReferenceGateway = fileReferenceGateway;
            _loadSettings = loadSettings;

            _dataSet = new DynamicDataSet();
            _table = _dataSet.AddTable(FileHistoryContract.TableName, 3);
            _fileColumn = _table.AddStringColumn(FileHistoryContract.FileColumn);
            _clientViewColumn = _table.AddStringColumn(FileHistoryContract.ClientViewColumn);
            _timestampColumn = _table.AddDateTimeColumn(FileHistoryContract.TimestampColumn);
        }

        protected override SelectQueryBuilder BuildSelectQuery()
        {
            SelectQueryBuilder q = SelectQueryBuilder.Create(SystemTables.FilesHistory, Database);
            // The three fields are selected in the order ReadRow reads them by ordinal: path at 0,
            // client view name at 1, timestamp at 2.
            q.AddField(Alias(_fileReferenceGateway.FileReference), _fileReferenceGateway.PathField);
            q.AddField(SystemTables.ClientViews, Fields.ClientViews.s_Name);
            q.AddField(Fields.FilesHistory.Timestamp);

            Join join = q.AddJoin(_fileReferenceGateway.FileReference, Alias(_fileReferenceGateway.FileReference));
            join.On.AddTerm(SystemTables.FilesHistory.ToString(), Fields.FilesHistory.FileID, "=", Alias(_fileReferenceGateway.FileReference), SystemFields.ObjectId.ToString());
            // Requiring CurrentVersion = 1 joins each history row to a single version of the file,
            // so rows are not repeated once per stored version.
            join.On.AddTerm(Alias(_fileReferenceGateway.FileReference), SystemFields.CurrentVersion, "=", 1);

            q.AddJoin(SystemTables.ClientViews.ToString())
                .On.AddTerm(SystemTables.FilesHistory.ToString(), Fields.FilesHistory.ClientViewID, "=", SystemTables.ClientViews.ToString(), Fields.ClientViews.s_ClientViewID);

            // A null or empty id list adds no file filter, so history for all files is read.
            if (_loadSettings.FileIds != null && _loadSettings.FileIds.Length > 0)
            {
                int[] ids = GetFilesId(_loadSettings.FileIds);
                // The one-of term splits a long list by the database's limit on list items.
                q.Where.AddOneOfTerm(Fields.FilesHistory.FileID, ids);
            }
            // EndDate is ignored without BeginDate. With begin day D and no EndDate, or one not
            // later than D, the range runs from midnight of D to midnight of D+1. With a later end
            // day E, it runs to midnight of E+1, so all of E is included.
            if (_loadSettings.BeginDate != null)
            {
                q.Where.AddTerm(Fields.FilesHistory.Timestamp, ">=", q.Escape(_loadSettings.BeginDate.Value.Date));

                DateTime endDate = _loadSettings.EndDate != null && _loadSettings.EndDate > _loadSettings.BeginDate ? _loadSettings.EndDate.Value : _loadSettings.BeginDate.Value;
                q.Where.AddTerm(Fields.FilesHistory.Timestamp, "<", q.Escape(endDate.Date.AddDays(1)));
            }

            return q;
        }

        protected override DynamicDataSet CreateCollection(int size)
        {
            // Rows are cleared before BeginChanges, so each page starts empty and its changes stay
            // open until ReadPage ends them.
            _dataSet.ClearRows(size);
            _dataSet.BeginChanges();

            return _dataSet;
        }

        protected override DynamicDataSet ReadPage(out int count)
        {
            DynamicDataSet dataSet = base.ReadPage(out count);
            dataSet.EndChanges();

            return dataSet;
        }

        protected override bool ReadRow(DbDataReader reader, DynamicDataSet objects)
        {
            // Every record adds a row and the method always returns true, so no record is skipped.
            int row = _table.AddRow();

            _fileColumn.SetValue(row, reader.GetString(0));
            _clientViewColumn.SetValue(row, reader.GetString(1));
            _timestampColumn.SetValue(row, reader.GetDateTime(2));

            return true;
        }

        /// <summary>
        /// Формирует список Id объектов, историю которых нужно отобразить. Если в справочнике используется жёсткая классификация, история отображается на объект и все его классификаторы
        /// </summary>
        /// <param name="ids">Начальный список Id объектов</param>
        /// <returns>Список Id объектов.</returns>
        private int[] GetFilesId(int[] ids)
        {
            ClassesGateway classGateway = new ClassesGateway(_fileReferenceGateway);
            // The classes found for the reference's folder decide which classifying term, if any,
            // the search gets.
            List<int> classIds = classGateway.GetFolderClasses(_fileReferenceGateway.FileReference.Key.Id);

            DataLoadSettings dataLoadSettings = new DataLoadSettings();

            dataLoadSettings.SearchTerms = new TermGroup();
            // Several classes give an is-one-of term, exactly one gives an equality term, and none
            // leaves the term group empty.
            if (classIds.Count > 1)
                dataLoadSettings.SearchTerms.AddTerm(_fileReferenceGateway.FileReference.Key.Id, SystemFields.Classifying, OperationType.IsOneOf, classIds);
            else if (classIds.Count == 1)
                dataLoadSettings.SearchTerms.AddTerm(_fileReferenceGateway.FileReference.Key.Id, SystemFields.Classifying, OperationType.Equal, classIds[0]);

            ReferenceGateway referenceProvider = new ReferenceGateway(_fileReferenceGateway, _fileReferenceGateway.FileReference);

            // The ids found by the search are joined with the original ids, so the requested files
            // are kept even when the search returns nothing.
            return referenceProvider.GetReferenceData(dataLoadSettings, ids, 0).GetIds().Union(ids).Distinct().ToArray();
        }
    }
}
