/*
 * Checks, before import, whether legacy reference objects would break the unique indexes of their
 * destination groups. For each imported reference it resolves the legacy-to-new group mappings and
 * loads the destination group tree. For every index of the master group it gathers the
 * non-abstract destination classes bound to that index and the compare parameters matching its
 * fields, then asks ComareRefrence.CheckSimilar for duplicate counts. Groups and classes with
 * duplicates are collected into a report shown in an Abort/Retry/Ignore dialog. The selected
 * archives are loaded lazily on the first run, and their document ids are passed on when
 * CheckByHieracyTree is set.
 */
using System;
using Index = SelroLia.DOCs.Data.Index;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data.Stages;

namespace SelroLia.DOCs.Converter.Actions
{
    class CheckSimilarObjectsAction : CheckNomenclatureObjectsAction
    {
        /// <summary>
        /// Reference list whose entries marked for import drive the check.
        /// </summary>
        ImportedRefrenceList _refrenceList;
        /// <summary>
        /// May be null when passed in; CheckObjects then builds and loads it on first use.
        /// </summary>
        LegacySelectArchives _legacySelectArchives;
        /// <summary>
        /// Builds the base action from source connection parameters.
        /// </summary>
        public CheckSimilarObjectsAction
            (
                ImportContext context,
                String sourceServerName,
                String sourceDbName,
                String sourceUserLogin,
                String sourceUserPassword,
                ImportedRefrenceList refrenceList,
                Boolean checkByHieracyTree,
                LegacySelectArchives legacySelectArchives
            )
            :
            base(context, sourceServerName, sourceDbName, sourceUserLogin, sourceUserPassword, checkByHieracyTree)
        {
            _refrenceList = refrenceList;
            _legacySelectArchives = legacySelectArchives;
        }

        /// <summary>
        /// Builds the base action around an already created source database gateway.
        /// </summary>
        public CheckSimilarObjectsAction
            (
                ImportContext context,
                DatabaseGateway sourceDatabase,
                ImportedRefrenceList refrenceList,
                Boolean checkByHieracyTree,
                LegacySelectArchives legacySelectArchives
            )
            :
            base(context, sourceDatabase, checkByHieracyTree)
        {
            _refrenceList = refrenceList;
            _legacySelectArchives = legacySelectArchives;
        }

        public override String ToString()
        {
            return String.Format(Converter.Properties.Resources.CheckSimilarObjects);
        }

        /// <summary>
        /// Always asks for the dialog, so duplicates are reported interactively rather than only
        /// through a return value.
        /// </summary>
        protected override void Run(DatabaseSession destinationDatabaseSession)
        {
            CheckObjects(destinationDatabaseSession, true);
        }


        /// <summary>
        /// Returns true on every path that ends normally, also after Ignore or when throwException
        /// is false; duplicates surface only through the dialog, the raised message or the
        /// exception thrown on Abort.
        /// </summary>
        private Boolean CheckObjects(DatabaseSession destinationDatabaseSession, Boolean throwException)
        {
            if (_legacySelectArchives == null)
                _legacySelectArchives = new LegacySelectArchives(destinationDatabaseSession.Database, _sourceDatabase);
            if (!_legacySelectArchives.Loaded)
                _legacySelectArchives.Load();

            // Each pass, including one started by Retry, begins with an empty parameter group
            // cache before any group tree is read.
            ParameterGroupCache.Clear();

            ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(destinationDatabaseSession.Database, DefaultSession);
            LegacyGroups legacyGroups = new LegacyGroups(destinationDatabaseSession);
            legacyGroups.Load();
            ClassesGateway classesGateway = new ClassesGateway(destinationDatabaseSession.Database, DefaultSession);

            OldDatabase oldDatabase = new OldDatabase(_sourceDatabase);

            IndexesGateway indexesGateway = new IndexesGateway(classesGateway);

            Scheme newScheme;

            SchemeData schemeData = (new SchemeStageGateway(destinationDatabaseSession.Database, DefaultSession)).GetSchemes(null);
            newScheme = schemeData.Schemes.FirstOrDefault(s => s.Key.Guid == OldObjectsGuid.DefaultOldStagesScheme);
            Stage oldStageTemplate = schemeData.Stages.FirstOrDefault(stg => stg.Key.Guid == new Guid("69648F33-CE9C-465C-B786-4950D2AF6637"));
            List<String> message = new List<String>();

            // Only references marked for import are checked; the system groups for users, units
            // and file servers and the message info group are left out.
            foreach (ImportedRefrenceList.OLDRefrence oldRef in _refrenceList.References.FindAll(oldRef => oldRef.import && oldRef.rowguid != SystemParameterGroups.Users && oldRef.rowguid != SystemParameterGroups.Units
                && oldRef.rowguid != SystemParameterGroups.Units && oldRef.rowguid != SystemParameterGroups.FileServers && oldRef.rowguid != OldGroupsGuid.MessageInfo))
            {
                // A legacy reference may map to several destination groups, so each mapping is
                // checked on its own.
                List<LegacyGroups.LegacyGroup> mg = legacyGroups.FindNewListAdd(oldRef.rowguid);
                // Documents also pulls in the mapping for the Files group, so file records are
                // checked together with document records.
                if (oldRef.rowguid == SystemParameterGroups.Documents)
                {
                    LegacyGroups.LegacyGroup nlist = legacyGroups.FindNew(SystemParameterGroups.Files, SystemParameterGroups.Files);
                    mg.Add(nlist);
                }
                foreach (LegacyGroups.LegacyGroup m in mg)
                {
                    // Mappings into Nomenclature are not checked here.
                    if (m.NewGuid == SystemParameterGroups.Nomenclature)
                        continue;
                    // These three modes restrict which old groups FindOld may match below.
                    List<SourceImportRec> importModes = new List<SourceImportRec>();
                    importModes.Add(SourceImport.auto);
                    importModes.Add(SourceImport.intoExisting);
                    importModes.Add(SourceImport.convertToList);
                    // An empty tree means there is no destination group to check against, so the
                    // mapping is skipped.
                    ParameterGroupCollection parameterGroupCollection = groupsGateway.GetParameterGroupTree(
                        new GuidKey(0, m.NewGuid), LoadChildParameterGroupsMode.All, true, true);
                    if (parameterGroupCollection.Count == 0)
                        continue;
                    // Uniqueness is checked only when the group is imported as ordinary objects:
                    // its mode is not convertToList, its old group is not convertible to a list,
                    // or the old database rejects the list conversion for its data.
                    if (m == null || m.Import != SourceImport.convertToList || !OldGroupsGuid.ConvertibleToList(m.OldGuid) || !oldDatabase.IsValidToListConversion(m, legacyGroups.legacyParameters))
                    {

                        // Uniqueness is defined by the master group's indexes; a group without
                        // indexes has nothing to check.
                        ParameterGroup newGroup = parameterGroupCollection.GetMasterGroup();
                        List<Index> indexes = newGroup.Indexes;
                        if (indexes.Count == 0)
                            continue;


                        // Prepares the comparison between the legacy and destination group; its
                        // CompareParameters and PrepareClasses are used below, and a missing
                        // MasterGroup ends the check for this mapping.
                        ComareRefrence comFiles = new ComareRefrence(m, _sourceDatabase, destinationDatabaseSession.Database, legacyGroups, true, 0);
                        comFiles.Prepare(true);
                        int newGroupID = 0;
                        if (comFiles.MasterGroup == null)
                            continue;

                        newGroupID = newGroup.Key.Id;

                        ReferenceClassesInfo newClasses = classesGateway.GetReferenceClasses(newGroup.Key.Id, true, false);

                        groupsGateway.GetParameterGroupTree(new GuidKey(newGroupID, Guid.Empty), LoadChildParameterGroupsMode.All, false, true);


                        LegacyGroups.LegacyGroup old = legacyGroups.FindOld(newGroup.Key.Guid, m.NewGuid, importModes).FirstOrDefault();

                        ReferenceClassesInfo newStages = new ReferenceClassesInfo();
                        ReferenceClassesInfo oldStages = new ReferenceClassesInfo();

                        // Pairs legacy classes with destination classes; each entry's legacyClass
                        // carries the destination class GUID used for matching below.
                        List<ClassDocs11> alllegacyClasses = comFiles.PrepareClasses
                            (newGroup, legacyGroups,
                            m, newClasses,
                            true);
                        List<GuidKey> catIntoList = new List<GuidKey>();
                        // Passed to CheckSimilar together with the group tree.
                        ReferenceGateway refGateway = new ReferenceGateway(groupsGateway, newGroup);

                        // Each index is checked separately, with only the classes that use it as
                        // their unique index.
                        foreach (Index ind in indexes)
                        {
                            List<ClassDocs11> sourcelegacyClasses = new List<ClassDocs11>();
                            List<ClassObject> resultClasses = new List<ClassObject>();

                            foreach (ClassObject resClass in newClasses.Classes)
                            {
                                // A non-zero UniqueIndexId is used as is; when it is zero the
                                // gateway is asked. For example, a class with UniqueIndexId 0
                                // whose looked-up index is 7 joins only the check of the index
                                // with id 7.
                                int ix = resClass.UniqueIndexId != 0 ? resClass.UniqueIndexId : indexesGateway.GetClassUniqueIndex(resClass.GroupId, resClass.Key.Id);
                                if (ix == ind.Key.Id)
                                    resultClasses.Add(resClass);
                            }
                            if (resultClasses != null)
                            {
                                foreach (ClassObject c in resultClasses)
                                {
                                    // Abstract classes are left out, and a class takes part only
                                    // if a legacy class maps to it and that legacy class is not
                                    // marked to be skipped.
                                    if (c.Abstract)
                                        continue;

                                    ClassDocs11 classFound = alllegacyClasses.Find(cl => { return cl.legacyClass != null && cl.legacyClass.destinationClassGUID == c.Key.Guid; });
                                    if (classFound != null && !SourceImport.Skip(classFound.legacyClass.import))
                                        sourcelegacyClasses.Add(classFound);
                                }

                                List<CompareParameter> RealCompParams = new List<CompareParameter>();

                                // Translates each index field into a compare parameter; fields
                                // without a match are dropped, so the check may use fewer fields
                                // than the index has.
                                foreach (IndexParameter indPar in ind.Parameters)
                                {
                                    CompareParameter comP = null;
                                    // Negative ids are matched by legacy field name instead of
                                    // parameter id; only -15 has a name, ParentID, compared
                                    // case-insensitively, so any other negative id yields nothing.
                                    if (indPar.ParameterId < 0)
                                    {
                                        String oldFieldName = String.Empty;
                                        if (indPar.ParameterId == -15)
                                        {
                                            oldFieldName = "ParentID";
                                        }

                                        if (oldFieldName != String.Empty)
                                        {
                                            comP = comFiles.CompareParameters.FirstOrDefault(cp => cp.OldParameter != null && cp.OldParameter.ParFieldName.ToLower() == oldFieldName.ToLower());
                                        }
                                    }

                                    else
                                    {
                                        // Positive ids are matched against the destination
                                        // parameter's key id.
                                        comP = comFiles.CompareParameters.Find(cp => { return cp.NewParameter != null && cp.NewParameter.Key != null && cp.NewParameter.Key.Id == indPar.ParameterId; });
                                    }
                                    if (comP != null)
                                        RealCompParams.Add(comP);

                                }
                                // Without a matched field or a participating legacy class there is
                                // nothing to compare.
                                if (RealCompParams.Count() != 0 && sourcelegacyClasses.Count != 0)
                                {
                                    Dictionary<Int32, Int32> classCounts;

                                    List<int> selArchIds = new List<int>();
                                    // With CheckByHieracyTree the document ids of the selected
                                    // archives are passed to CheckSimilar; otherwise an empty list
                                    // is passed.
                                    if (CheckByHieracyTree)
                                    {
                                        foreach (LegacyArchive l in _legacySelectArchives.Archives)
                                            selArchIds.Add(l.DocId);
                                    }
                                    // Returns the number of similar objects found and, through
                                    // classCounts, counts keyed by legacy NodeTypeID.
                                    Int32 cnt = comFiles.CheckSimilar(RealCompParams, sourcelegacyClasses, m, refGateway, parameterGroupCollection, out classCounts, selArchIds);
                                    if (cnt > 0)
                                    {
                                        // Writes the group caption, then one indented line per
                                        // non-abstract class whose mapped, non-skipped legacy
                                        // class has a positive count; classCount then holds that
                                        // legacy class's count.
                                        message.Add(String.Format(" {0} ", newGroup.Caption));
                                        foreach (ClassObject c in resultClasses)
                                        {
                                            Int32 classCount = 0;
                                            if (!c.Abstract)
                                            {
                                                if (alllegacyClasses.Find(cl =>
                                                {
                                                    return cl.legacyClass != null && cl.legacyClass.destinationClassGUID == c.Key.Guid && !SourceImport.Skip(cl.legacyClass.import) &&
                                                    classCounts.TryGetValue(cl.NodeTypeID, out classCount) && (classCount > 0);
                                                }) != null)
                                                    message.Add("           - " + c.Name + " count = " + classCount);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            if (message.Count != 0)
            {
                if (throwException)
                {
                    string result = string.Empty;
                    // Both headers are inserted at position 0, so NotUniqueObjectsExists ends up
                    // first and CheckSimilarObjectsInReference second.
                    message.Insert(0, Converter.Properties.Resources.CheckSimilarObjectsInReference);
                    message.Insert(0, Converter.Properties.Resources.NotUniqueObjectsExists);
                    foreach (String mess in message)
                    {
                        // Every line, the first included, is preceded by a line break.
                        result += "\r\n" + mess;
                    }
                    // Listeners get the same lines, headers included, before the dialog blocks.
                    RaiseMessage(message);
                    DialogResult dialogResult = System.Windows.Forms.MessageBox.Show(result, Converter.Properties.Resources.CheckSimilarObjects.ToString(),
                    MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    switch (dialogResult)
                    {
                        case DialogResult.Abort:
                            // Abort stops the action with the full report as the exception
                            // message.
                            throw new Exception(result);

                        case DialogResult.Retry:
                            // Retry repeats the whole check, reloading groups and classes, and
                            // returns its result; Ignore leaves the switch and continues below.
                            return CheckObjects(destinationDatabaseSession, throwException);
                    }
                }
            }
            // Ensures the destination database has an open session when the action returns.
            if (destinationDatabaseSession.Database.SessionCount == 0)
                destinationDatabaseSession.Database.BeginSession();

            return true;
        }
    }
}
