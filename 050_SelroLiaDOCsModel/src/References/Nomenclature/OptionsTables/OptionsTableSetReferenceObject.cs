/*
 * Wraps one record of an options-table set. It exposes the set's name and comment fields, its
 * linked configuration manager object, and its to-many links to tables, constraints, project
 * options and project option values, and it adds or removes tables. Its main job is a deep copy
 * that rebuilds the set in dependency order: option values first, then the options that use them,
 * then the non-diversity tables, then the constraints. Copies that depend on other copies find
 * them by Code rather than by identity, so a copy is linked to the copied object that has the same
 * code. Every new object goes into one save set, which is either committed or cancelled as a
 * whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    /// <summary>
    /// Объект набора таблиц опций.
    /// </summary>
    public class OptionsTableSetReferenceObject : SpecialReferenceObject<OptionsTableSetReference>
    {
        internal OptionsTableSetReferenceObject(OptionsTableSetReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Объект настройки состава изделия, на основе которой может быть создана комплектация, затем загрузка данных комплектации в набор таблиц.
        /// </summary>
        public ReferenceObject ConfigurationManagerObject
        {
            // Both accessors use the single-object link under
            // RelationKeys.ConfigurationManagerObject. The set copy reuses this same object rather
            // than copying it.
            get { return GetObject(RelationKeys.ConfigurationManagerObject); }
            set { SetLinkedObject(RelationKeys.ConfigurationManagerObject, value); }
        }

        /// <summary>
        /// Класс набора таблиц опций.
        /// </summary>
        public OptionsTableSetType Class
        {
            // This is a direct cast of the base class object, so a class object of any other type
            // throws InvalidCastException.
            get { return (OptionsTableSetType)base.Class; }
        }

        /// <summary>
        /// Наименование.
        /// </summary>
        public string Name
        {
            // The value is held in a StringParameter under FieldKeys.Name and is cast from object
            // on read.
            get { return (string)((StringParameter)this[FieldKeys.Name]).Value; }
            set { ((StringParameter)this[FieldKeys.Name]).Value = value; }
        }

        /// <summary>
        /// Комментарий.
        /// </summary>
        public string Comment
        {
            // This property is read-only here; a copy gets its value only through CreateCopy.
            get { return (string)((StringParameter)this[FieldKeys.Comment]).Value; }
        }

        /// <summary>
        /// Таблицы опций.
        /// </summary>
        public IList<OptionsTableReferenceObject> OptionsTables
        {
            // The cast goes through object, so it succeeds only if the link collection at run time
            // implements this typed list; otherwise it throws InvalidCastException. The same holds
            // for the next three lists.
            get { return (IList<OptionsTableReferenceObject>)(object)Links.ToMany[RelationKeys.OptionsTables].Objects; }
        }

        /// <summary>
        /// Ограничения на совместимость опций.
        /// </summary>
        public IList<ConstraintReferenceObject> Constraints
        {
            get { return (IList<ConstraintReferenceObject>)(object)Links.ToMany[RelationKeys.Constraints].Objects; }
        }

        /// <summary>
        /// Комбинации опций для данного набора таблиц.
        /// </summary>
        public IList<ProjectOptionsReferenceObject> ProjectOptions
        {
            get { return (IList<ProjectOptionsReferenceObject>)(object)Links.ToMany[RelationKeys.ProjectOptions].Objects; }
        }

        /// <summary>
        /// Значения опций для таблицы опций.
        /// </summary>
        public IList<ProjectOptionValuesReferenceObject> ProjectOptionValues
        {
            get { return (IList<ProjectOptionValuesReferenceObject>)(object)Links.ToMany[RelationKeys.ProjectOptionValues].Objects; }
        }

        /// <summary>
        /// Добавляет таблицу <see cref="OptionsTableReferenceObject"/> в набор.
        /// </summary>
        /// <param name="table">Таблица, добавляемая в набор.</param>
        /// <returns>Таблица из набора.</returns>
        public OptionsTableReferenceObject AddTable(OptionsTableReferenceObject table)
        {
            // The result of AddLinkedObject is converted with as, so the caller gets null when the
            // added object is not an option table.
            return AddLinkedObject(RelationKeys.OptionsTables, table) as OptionsTableReferenceObject;
        }

        /// <summary>
        /// Копирует набор таблиц <see cref="OptionsTableReferenceObject"/>.
        /// </summary>
        /// <param name="saveSet">Набор сохранения.</param>
        /// <returns>Объект копии <see cref="OptionsTableSetReferenceObject"/>.</returns>
        public OptionsTableSetReferenceObject CopyTableSet(ReferenceObjectSaveSet saveSet = null)
        {
            // The method owns the save set only when the caller passes none, and then it commits
            // or cancels that set itself. A caller's save set is left open, so the copies stay
            // pending until the caller ends or cancels it.
            var closeSaveSet = saveSet == null;
            saveSet = saveSet ?? new ReferenceObjectSaveSet();

            try
            {
                var tableSetCopy = CreateTableSetCopy(saveSet);
                if (closeSaveSet)
                    saveSet.EndChanges();

                return tableSetCopy;
            }
            catch (Exception)
            {
                if (closeSaveSet)
                    saveSet.CancelChanges();
                // The save set is cancelled first, and then the original exception is rethrown
                // with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// Возвращает массив основных таблиц <see cref="OptionsTableReferenceObject"/>.
        /// </summary>
        /// <returns>Массив основных таблиц.</returns>
        public OptionsTableReferenceObject[] GetMajorTables()
        {
            // Major and minor tables are picked by Kind, so diversity-kind tables appear in
            // neither result.
            return GetTablesByKind(OptionTableKind.Major);
        }

        /// <summary>
        /// Возвращает массив минорных таблиц <see cref="OptionsTableReferenceObject"/>.
        /// </summary>
        /// <returns>Массив минорных таблиц.</returns>
        public OptionsTableReferenceObject[] GetMinorTables()
        {
            return GetTablesByKind(OptionTableKind.Minor);
        }

        /// <summary>
        /// Удаляет таблицу <see cref="OptionsTableReferenceObject"/> из набора.
        /// </summary>
        /// <param name="table">Таблица для удаления.</param>
        /// <returns>Значение True при успехе, в противном случае - значение False.</returns>
        public bool RemoveTable(OptionsTableReferenceObject table)
        {
            // The result comes straight from RemoveLinkedObject on the tables link.
            return RemoveLinkedObject(RelationKeys.OptionsTables, table);
        }

        private OptionsTableReferenceObject[] GetTablesByKind(OptionTableKind kind)
        {
            // The filter keeps the link order and yields an empty array when no table has the
            // given kind.
            return OptionsTables.Where(t => t.Kind == kind).ToArray();
        }

        private OptionsTableSetReferenceObject CreateTableSetCopy(ReferenceObjectSaveSet saveSet)
        {
            // The copy keeps this set's class and parent. It is added to the save set before its
            // children so that all new objects are saved together.
            var tableSetCopy = (OptionsTableSetReferenceObject)CreateCopy(Class, Parent);
            saveSet.Add(tableSetCopy);

            // Option values are copied first because the option copies and the incomplete
            // configuration copies look up their values in this list.
            var projectOptionValuesCopies = CopyProjectOptionValues(ProjectOptionValues, ConfigurationManagerObject, saveSet);
            AddProjectOptionValues(tableSetCopy, projectOptionValuesCopies);

            // Options come before tables because each table copy attaches its row and column
            // options from these copies.
            var projectOptionsCopies = CopyProjectOptions(ProjectOptions, projectOptionValuesCopies, saveSet);
            AddProjectOptions(tableSetCopy, projectOptionsCopies);

            // Diversity-kind tables are left out, so the copied set holds only major and minor
            // tables.
            var optionTableCopies = CopyTables(OptionsTables.Where(t => t.Kind != OptionTableKind.Diversity).ToArray(), projectOptionsCopies,
                projectOptionValuesCopies, saveSet);
            AddTables(tableSetCopy, optionTableCopies);

            // Constraints are copied without any remapping of what they point to.
            var constraintsCopies = CopyConstraints(Constraints, saveSet);
            AddConstraints(tableSetCopy, constraintsCopies);

            // The copy links to the original's configuration manager object, which is shared and
            // not duplicated.
            tableSetCopy.SetLinkedObject(RelationKeys.ConfigurationManagerObject, ConfigurationManagerObject);
            return tableSetCopy;
        }

        private static IList<ConstraintReferenceObject> CopyConstraints(IList<ConstraintReferenceObject> constraints, ReferenceObjectSaveSet saveSet)
        {
            var constraintsCopies = new ConstraintReferenceObject[constraints.Count];
            for (var i = 0; i < constraints.Count; i++)
            {
                var constraint = constraints[i];
                // Each constraint copy keeps its source's class and parent, and its index matches
                // that of the source constraint.
                constraintsCopies[i] = (ConstraintReferenceObject)constraint.CreateCopy(constraint.Class, constraint.Parent);
                saveSet.Add(constraintsCopies[i]);
            }

            return constraintsCopies;
        }

        private static IEnumerable<OptionsTableReferenceObject> CopyTables(
            IList<OptionsTableReferenceObject> tables, IList<ProjectOptionsReferenceObject> projectOptionsCopies,
            IList<ProjectOptionValuesReferenceObject> projectOptionValuesCopies, ReferenceObjectSaveSet saveSet)
        {
            var optionTableCopies = new List<OptionsTableReferenceObject>();
            foreach (var table in tables)
            {
                // Each table copy is created and registered before its options and configurations
                // are attached to it.
                var tableCopy = (OptionsTableReferenceObject)table.CreateCopy(table.Class, table.Parent);
                saveSet.Add(tableCopy);

                // An option copy qualifies when any original row option has the same code. For
                // example, with row codes A and B and option copies A, B and C, only A and B are
                // added. Every copy with a matching code is added, so duplicate codes give
                // duplicate entries.
                var options = projectOptionsCopies.Where(o => table.OptionsInRows.Select(ro => ro.Code).Contains(o.Code));
                var columnOptions = projectOptionsCopies.Where(o => table.OptionsInColumns.Select(ro => ro.Code).Contains(o.Code));
                foreach (var rowOption in options)
                    tableCopy.AddOptionToRows(rowOption);
                foreach (var columnOption in columnOptions)
                    tableCopy.AddOptionToColumns(columnOption);

                // Each table gets its own incomplete configuration copies, whose values are bound
                // to the set-wide value copies.
                var incompleteConfigurationsCopies = CopyIncompleteConfigurations(table.IncompleteConfigurations, projectOptionValuesCopies, saveSet);
                AddIncompleteConfigurations(tableCopy, incompleteConfigurationsCopies);

                // The stage step runs after the table copy is fully populated.
                CopyStage(table, tableCopy);
                optionTableCopies.Add(tableCopy);
            }

            return optionTableCopies;
        }

        private static IList<ProjectOptionValuesReferenceObject> CopyProjectOptionValues(IList<ProjectOptionValuesReferenceObject> projectOptionValues,
            ReferenceObject configurationManagerObject, ReferenceObjectSaveSet saveSet)
        {
            // A null or empty input becomes a new empty list, so the later steps iterate over it
            // without null checks.
            if (projectOptionValues.IsNullOrEmpty())
                return new List<ProjectOptionValuesReferenceObject>();

            var projectOptionValuesCopies = new List<ProjectOptionValuesReferenceObject>(projectOptionValues.Count);
            foreach (var projectOptionValue in projectOptionValues)
            {
                var projectOptionValuesCopy = (ProjectOptionValuesReferenceObject)projectOptionValue.CreateCopy(projectOptionValue.Class, projectOptionValue.Parent);
                saveSet.Add(projectOptionValuesCopy);

                // The product option value is shared with the original, not copied. Each value
                // copy is also linked to the set's configuration manager object that the caller
                // passed in.
                projectOptionValuesCopy.SetLinkedObject(ProjectOptionValuesReferenceObject.RelationKeys.ProductOptionValue, projectOptionValue.ProductOptionValue);
                projectOptionValuesCopy.AddLinkedObject(ProjectOptionValuesReferenceObject.RelationKeys.ConfigurationManagerObjects, configurationManagerObject);
                projectOptionValuesCopies.Add(projectOptionValuesCopy);
            }

            return projectOptionValuesCopies;
        }

        private static IEnumerable<IncompleteConfigurationReferenceObject> CopyIncompleteConfigurations(IList<IncompleteConfigurationReferenceObject> configurations,
            IList<ProjectOptionValuesReferenceObject> projectOptionValuesCopies, ReferenceObjectSaveSet saveSet)
        {
            var incompleteConfigurationsCopies = new List<IncompleteConfigurationReferenceObject>(configurations.Count);
            // This dictionary is keyed by relation Id. A relation shared by several configurations
            // of one table is copied only once, and that single copy is attached to each of them.
            // For example, if C1 and C2 both reference relation 7, they get one copy. The
            // dictionary is made anew on each call, so each table gets separate relation copies.
            var incompleteConfigurationsRelationsCopies = new Dictionary<int, IncompleteConfigurationsRelationReferenceObject>();
            foreach (var configuration in configurations)
            {
                // The copy is listed and registered before its values and relations are attached.
                var configurationCopy = (IncompleteConfigurationReferenceObject)configuration.CreateCopy(configuration.Class, configuration.Parent);
                incompleteConfigurationsCopies.Add(configurationCopy);
                saveSet.Add(configurationCopy);

                // Value copies are matched by code against the original configuration's values,
                // and ToList fixes the matching result before it is passed on.
                var concreteProjectOptionValuesCopies = projectOptionValuesCopies.Where(v => configuration.OptionValues.Select(cv => cv.Code).Contains(v.Code)).ToList();
                AddOptionValues(configurationCopy, concreteProjectOptionValuesCopies);

                foreach (var relation in configuration.Relations)
                {
                    if (!incompleteConfigurationsRelationsCopies.TryGetValue(relation.Id, out var incompleteConfigurationsRelationCopy))
                    {
                        // Only the first time an Id appears is the relation copied and registered.
                        incompleteConfigurationsRelationCopy = (IncompleteConfigurationsRelationReferenceObject)relation.CreateCopy(relation.Class, relation.Parent);
                        saveSet.Add(incompleteConfigurationsRelationCopy);
                        incompleteConfigurationsRelationsCopies[relation.Id] = incompleteConfigurationsRelationCopy;
                    }

                    configurationCopy.AddRelation(incompleteConfigurationsRelationCopy);
                }
            }

            return incompleteConfigurationsCopies;
        }

        private static IList<ProjectOptionsReferenceObject> CopyProjectOptions(IList<ProjectOptionsReferenceObject> projectOptions,
            IList<ProjectOptionValuesReferenceObject> projectOptionValuesCopies, ReferenceObjectSaveSet saveSet)
        {
            if (projectOptions.IsNullOrEmpty())
                return new List<ProjectOptionsReferenceObject>();

            var projectOptionsCopies = new List<ProjectOptionsReferenceObject>(projectOptions.Count);
            foreach (var option in projectOptions)
            {
                // The option copy keeps its class and parent and is registered before its links
                // are set.
                var projectOptionsCopy = (ProjectOptionsReferenceObject)option.CreateCopy(option.Class, option.Parent);
                saveSet.Add(projectOptionsCopy);

                // The product option is shared with the original. The option's values are rebound
                // to the value copies whose codes match its original values.
                projectOptionsCopy.SetLinkedObject(ProjectOptionsReferenceObject.RelationKeys.ProductOption, option.ProductOption);
                foreach (var valueCopy in projectOptionValuesCopies.Where(cv => option.Values.Select(v => v.Code).Contains(cv.Code)))
                    projectOptionsCopy.AddLinkedObject(ProjectOptionsReferenceObject.RelationKeys.ProjectOptionValues, valueCopy);

                projectOptionsCopies.Add(projectOptionsCopy);
            }

            return projectOptionsCopies;
        }

        private static void CopyStage(OptionsTableReferenceObject source, OptionsTableReferenceObject dest)
        {
            // The copy is passed to Set on the source table's stage object. If either Stage along
            // the chain is null, nothing happens and the copy gets no stage from this step.
            source.SystemFields.Stage?.Stage?.Set(new ReferenceObject[] { dest });
        }

        private static void AddConstraints(OptionsTableSetReferenceObject tableSet, IList<ConstraintReferenceObject> constraints)
        {
            foreach (var constraintCopy in constraints)
                tableSet.AddLinkedObject(RelationKeys.Constraints, constraintCopy);
        }

        private static void AddTables(OptionsTableSetReferenceObject tableSet, IEnumerable<OptionsTableReferenceObject> tables)
        {
            // Tables are added through AddTable, the same path that public callers use.
            foreach (var tableCopy in tables)
                tableSet.AddTable(tableCopy);
        }

        private static void AddProjectOptionValues(OptionsTableSetReferenceObject tableSet, IEnumerable<ProjectOptionValuesReferenceObject> optionCalues)
        {
            foreach (var optionCalueCopy in optionCalues)
                tableSet.AddLinkedObject(RelationKeys.ProjectOptionValues, optionCalueCopy);
        }

        private static void AddProjectOptions(OptionsTableSetReferenceObject tableSet, IList<ProjectOptionsReferenceObject> projectOptions)
        {
            // The options link receives the copies in the same order as the original options.
            foreach (var projectOption in projectOptions)
                tableSet.AddLinkedObject(RelationKeys.ProjectOptions, projectOption);
        }

        private static void AddIncompleteConfigurations(OptionsTableReferenceObject table, IEnumerable<IncompleteConfigurationReferenceObject> configurations)
        {
            foreach (var configurationCopy in configurations)
            {
                // Each configuration copy points back to its new table before it is added to that
                // table's configurations.
                configurationCopy.Table = table;
                table.AddIncompleteConfiguration(configurationCopy);
            }
        }

        private static void AddOptionValues(IncompleteConfigurationReferenceObject configuration, IList<ProjectOptionValuesReferenceObject> optionValues)
        {
            // Each matched value copy is added to the configuration through its own AddOptionValue
            // method.
            foreach (var valueCopyToAdd in optionValues)
                configuration.AddOptionValue(valueCopyToAdd);
        }

        /// <summary>
        /// Ключи полей набора таблиц опций.
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование.
            /// </summary>
            public static readonly Guid Name = new Guid("f6ce42e7-2b50-444f-8cd9-06a3231e8715");

            /// <summary>
            /// Комментарий.
            /// </summary>
            public static readonly Guid Comment = new Guid("b44b636d-f120-45ac-9076-48f9057805d3");
        }

        /// <summary>
        /// Ключы отношений набора таблиц опций.
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Таблицы опций.
            /// </summary>
            public static readonly Guid OptionsTables = new Guid("6e9899a5-41a7-47e6-8bd8-983e99c00981");

            /// <summary>
            /// Ограничения на совместимость опций.
            /// </summary>
            public static readonly Guid Constraints = new Guid("9551266d-189e-4bb5-acc0-3c896cdcd790");

            /// <summary>
            /// Объект настройки состава изделия, на основе которой может быть создана комплектация, затем загрузка данных комплектации в набор таблиц.
            /// </summary>
            public static readonly Guid ConfigurationManagerObject = new Guid("5e8bce4a-a0ca-44be-8af8-37b13eca5de8");

            /// <summary>
            /// Объекты класса, связанного с настройкой состава изделия.
            /// </summary>
            public static readonly Guid LinkedConfigurationManagerObjects = new Guid("c406b836-b2dc-4639-8d44-4208c5ad3eb1");

            /// <summary>
            /// Комбинации опций для данного набора таблиц.
            /// </summary>
            public static readonly Guid ProjectOptions = new Guid("c4bfccaf-7d2a-4364-96f1-b90f5a27f537");

            /// <summary>
            /// Значения опций для таблицы опций.
            /// </summary>
            public static readonly Guid ProjectOptionValues = new Guid("1628b048-2023-4a88-b4f2-cfbe3f248411");
        }
    }
}
