using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Вспомогательный класс, содержит константы, использующиеся в запросах objects readers'ов 
    /// и в методах их модификации под нужды построения runtime условий
    /// </summary>
    static class ObjectReadersConsts
    {
        /// <summary>
        /// The '#' prefix is put only into the SqlServer names, e.g.
        /// "#DigitalStructure_%%AutoAlias%%". PostgreSql also passes it as argument {0}, but its
        /// format strings never use {0}, so String.Format ignores it there. Oracle does not pass it
        /// at all.
        /// </summary>
        private const char _tempTableSign = '#';

        /// <summary>
        /// Префикс имени временной таблицы
        /// </summary>
        public const string TempPrefix = "t_";

        /// <summary>
        /// Класс содержит константы для сложных иерархий
        /// </summary>
        public static class ComplexHierarchy
        {
            #region Вспомогательные классы

            /// <summary>
            /// Класс, содержит константы для обозначения переменных
            /// </summary>
            public static class Variables
            {
                /// <summary>
                /// Значение уровня
                /// </summary>
                public const string LevelValue = "LEVEL_VALUE";

                /// <summary>
                /// Счётчик
                /// </summary>
                public static readonly string PreviousCount = "previousCount_%%AutoAlias%%";

                /// <summary>
                /// Уровень рекурсии
                /// </summary>
                public static readonly string RecursionLevel = "recursionLevel_%%AutoAlias%%";
            }

            /// <summary>
            /// Класс, содержит константы для обозначения таблиц
            /// </summary>
            public static class Tables
            {
                /// <summary>
                /// One value serves two roles. It is the SqlServer and PostgreSql
                /// AppropriateObjects variable name as it stands. It also becomes the body of their
                /// temp table names: "#AppropriateObjects_%%AutoAlias%%" for SqlServer and
                /// "t_AppropriateObjects_%%AutoAlias%%" for PostgreSql. Editing it renames all four
                /// together. Oracle builds its own "AO_" names and is not affected.
                /// </summary>
                private const string _appropriateObjects = "AppropriateObjects_%%AutoAlias%%";

                #region Схемы таблиц для конкретного типа БД

                #region Именные таблицы

                #region SqlServer

                /// <summary>
                /// These are static readonly rather than const because String.Format is not a
                /// compile-time constant. The values are computed once, during type initialization.
                /// The literal "%%AutoAlias%%" is kept as text inside each name, so every value
                /// still contains it and must be handled as a string after this class is loaded.
                /// </summary>
                public static class SqlServer
                {
                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты исходной структуры
                    /// </summary>
                    public static readonly string TempTableDigitalStructure = String.Format("{0}DigitalStructure_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты выборки объектов уровней
                    /// </summary>
                    public static readonly string TempTableLevelObjects = String.Format("{0}LevelObjects_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя временной таблицы, хранящей уже пройденные условия
                    /// </summary>
                    public static readonly string TempTableAppropriateObjects = String.Format("{0}{1}", _tempTableSign, _appropriateObjects);

                    /// <summary>
                    /// Имя временной таблицы, задействованной в первой итерации
                    /// </summary>
                    public static readonly string TempTableFirstIteration = String.Format("{0}FirstIteration_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя временной таблицы, реализующей previous состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTablePreviousIteration = String.Format("{0}PreviousIteration_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя временной таблицы, реализующей current состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTableCurrentIteration = String.Format("{0}CurrentIteration_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя временной таблицы, содержащей результат раскрытия структуры
                    /// </summary>
                    public static readonly string TempTableResults = String.Format("{0}Result_{1}", _tempTableSign, "%%AutoAlias%%");

                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне иерархии
                    /// </summary>
                    public static readonly string AppropriateObjects = _appropriateObjects;
                    
                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне конфигурации
                    /// </summary>
                    public static readonly string ConfiguredObjects = "ConfiguredObjects_%%AutoAlias%%";
                    
                    /// <summary>
                    /// Имя переменной, хранящей объекты, встречающиеся в ходе раскрытия связей
                    /// </summary>
                    public static readonly string TraversedObjects = "TraversedObjects_%%AutoAlias%%";
                }

                #endregion

                #region PostgreSql

                /// <summary>
                /// Each format string uses only {1} (the alias placeholder or _appropriateObjects)
                /// and {2} (TempPrefix). The '#' in slot {0} is therefore dropped. For example,
                /// TempTableLevelObjects becomes "t_LevelObjects_%%AutoAlias%%". Reordering the
                /// arguments or adding {0} to a pattern would change every generated name.
                /// </summary>
                public static class PostgreSql
                {
                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты исходной структуры
                    /// </summary>
                    public static readonly string TempTableDigitalStructure = String.Format("{2}DigitalStructure_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты выборки объектов уровней
                    /// </summary>
                    public static readonly string TempTableLevelObjects = String.Format("{2}LevelObjects_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, хранящей уже пройденные условия
                    /// </summary>
                    public static readonly string TempTableAppropriateObjects = String.Format("{2}{1}", _tempTableSign, _appropriateObjects, TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, задействованной в первой итерации
                    /// </summary>
                    public static readonly string TempTableFirstIteration = String.Format("{2}FirstIteration_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, реализующей previous состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTablePreviousIteration = String.Format("{2}PreviousIteration_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, реализующей current состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTableCurrentIteration = String.Format("{2}CurrentIteration_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, содержащей результат раскрытия структуры
                    /// </summary>
                    public static readonly string TempTableResults = String.Format("{2}Result_{1}", _tempTableSign, "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне иерархии
                    /// </summary>
                    public static readonly string AppropriateObjects = _appropriateObjects;
                    
                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне конфигурации
                    /// </summary>
                    public static readonly string ConfiguredObjects = "ConfiguredObjects_%%AutoAlias%%";
                    
                    /// <summary>
                    /// Имя переменной, хранящей объекты, встречающиеся в ходе раскрытия связей
                    /// </summary>
                    public static readonly string TraversedObjects = "TraversedObjects_%%AutoAlias%%";
                }

                #endregion
                
                #region Oracle

                /// <summary>
                /// The names use two-letter or three-letter abbreviations with TempPrefix. For
                /// example, TempTableDigitalStructure is "t_DS_%%AutoAlias%%" and TempTableResults
                /// is "t_Res_%%AutoAlias%%". The variable names below drop TempPrefix
                /// ("AO_%%AutoAlias%%"), so each variable still differs from the temp table of the
                /// same abbreviation ("t_AO_%%AutoAlias%%").
                /// </summary>
                public static class Oracle
                {
                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты исходной структуры
                    /// </summary>
                    public static readonly string TempTableDigitalStructure = String.Format("{1}DS_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, хранящей промежуточные результаты выборки объектов уровней
                    /// </summary>
                    public static readonly string TempTableLevelObjects = String.Format("{1}LO_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, хранящей уже пройденные условия
                    /// </summary>
                    public static readonly string TempTableAppropriateObjects = String.Format("{1}AO_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, задействованной в первой итерации
                    /// </summary>
                    public static readonly string TempTableFirstIteration = String.Format("{1}FI_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, реализующей previous состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTablePreviousIteration = String.Format("{1}PI_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, реализующей current состояние в рамках обработки рекурсии вида ‘Contained lowest’
                    /// </summary>
                    public static readonly string TempTableCurrentIteration = String.Format("{1}CI_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя временной таблицы, содержащей результат раскрытия структуры
                    /// </summary>
                    public static readonly string TempTableResults = String.Format("{1}Res_{0}", "%%AutoAlias%%", TempPrefix);

                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне иерархии
                    /// </summary>
                    public static readonly string AppropriateObjects = "AO_" + "%%AutoAlias%%";

                    /// <summary>
                    /// Имя переменной, хранящей объекты, прошедшие условие на первом уровне конфигурации
                    /// </summary>
                    public static readonly string ConfiguredObjects = "CO_" + "%%AutoAlias%%";

                    /// <summary>
                    /// Имя переменной, хранящей объекты, встречающиеся в ходе раскрытия связей
                    /// </summary>
                    public static readonly string TraversedObjects = "TO_" + "%%AutoAlias%%";
                }

                #endregion

                #endregion

                #region Безымянные таблицы

                #region SqlServer

                /// <summary>
                /// Имя cte терма, хранящий информацию о подходящих объектах
                /// </summary>
                public const string SearchQueryCte = "SearchQueryCte";

                /// <summary>
                /// Имя cte терма, хранящий информацию об объектах, с учётом уровней
                /// </summary>
                public const string LevelObjectsRecursive = "LevelObjectsRecursive";

                /// <summary>
                /// Имя cte терма, хранящий информацию о результирующей схеме
                /// </summary>
                public const string DigitalStructureHierarchy = "DigitalStructureHierarchy";

                #region LinkedSelectedRevisions запрос + релевантные строковые константы

                /// <summary>
                /// Имя cte терма, который используется для поиска последней ревиз через ObjectLink
                /// </summary>
                public const string LinkedSelectedRevisionsCte = "LinkedSelectedRevisions"; // не включаем имя ввиду того, что переменные требуется продубировать в сам запрос

                /// <summary>
                /// Сокращение таблицы подходящих объектов для использования в терме поиска последней ревиз через ObjectLink
                /// </summary>
                public const string AppropriateObjectsShort = "AO"; // не включаем имя ввиду того, что переменные требуется продубировать в сам запрос

                /// <summary>
                /// Сокращение таблицы уровней для использования в терме поиска последней ревиз через ObjectLink
                /// </summary>
                public const string LevelObjectsShort = "LO"; // не включаем имя ввиду того, что переменные требуется продубировать в сам запрос

                #endregion
                
                /// <summary>
                /// Шаблон названия для cte выражения стартовых обьектов
                /// </summary>
                public const string AnchorObjectsNameTemplate = "NR_AnchorObjects_{0}";
                
                /// <summary>
                /// Шаблон названия для cte выражения нижних уровней
                /// </summary>
                public const string LevelDownObjectsNameTemplate = "NR_LevelDownObjects_{0}";
                
                /// <summary>
                /// Шаблон названия для cte выражения верхних уровней
                /// </summary>
                public const string LevelUpObjectsNameTemplate = "NR_LevelUpObjects_{0}";
                
                /// <summary>
                /// Шаблон названия для cte выражения фильтрации
                /// </summary>
                public const string FilteredObjectsNameTemplate = "NR_FilteredObjects_{0}";
                #endregion

                #endregion

                #endregion

                /// <summary>
                /// Шаблон имени запроса ObjectReadersConsts.SimpleHierarchy.Tables.InnerRequests. Должен использоваться совместно с string.Format.
                /// </summary>
                public const string InnerRequestTableNameTemplate = "In_Ref_{0}";

                /// <summary>
                /// Шаблон имени таблицы для стржки «all iterations» в рамках поиска по сложной структуре. Имеет вид «ALL_ITERATIONS__«. Использовать совместно с string.Format.
                /// </summary>
                public const string AllIterationsTableNameTemplate = "ALL_ITERATIONS__{0}";

                /// <summary>
                /// Шаблон имени таблицы для стржки «last iterations» в рамках поиска по сложной структуре. Имеет вид «LAST_ITERATION__«. Использовать совместно с string.Format.
                /// </summary>
                public const string LastIterationTableNameTemplate = "LAST_ITERATION__{0}";

                /// <summary>
                /// Шаблон имени таблицы для объединения таблиц LevelObjectsRecursive и DigitalStructureHierarchy в рамках поиска по сложной структуре. Имеет вид «JOINED_LEVEL__«. Использовать совместно с string.Format.
                /// </summary>
                public const string JoinedLevelTableNameTemplate = "JOINED_LEVEL__{0}";

            }

            #endregion

            #region Константы для полей

            /// <summary>
            /// Класс содержит константы для полей
            /// </summary>
            public static class Fields
            {
                /// <summary>
                /// Идентификатор ссылочного поля
                /// </summary>
                public const string HierPk = "Hier_s_PK";

                /// <summary>
                /// Имя поля первичного ключа
                /// </summary>
                public const string RefPK = "Ref_s_PK";

                /// <summary>
                /// Имя поля, содержащего идентификатор объекта
                /// </summary>
                public const string RefObjectId = "Ref_s_ObjectID";

                /// <summary>
                /// Имя поля, содержащего идентификатор контейнера
                /// </summary>
                public const string RefContainerId = "Ref_s_ContainerID";

                /// <summary>
                /// Имя поля, содержащего идентификатор родительского объекта для связи
                /// </summary>
                public const string RefParentId = "Ref_s_ParentID";

                /// <summary>
                /// Имя поля, содержащего идентификатор иерархической связи
                /// </summary>
                public const string RefHierLinkId = "Ref_s_HierarchyLinkID";

                /// <summary>
                /// Имя поля, содержащего идентификатор исходного объекта
                /// </summary>
                public const string RefOriginalId = "Ref_s_OriginalID";

                /// <summary>
                /// Имя поля, содержащего информацию о глубине
                /// </summary>
                public const string Level = "Level";
            }

            #endregion
        }

        /// <summary>
        /// Класс, содержит константы для присвоения псевдонимов
        /// </summary>
        public static class Aliases
        {
            /// <summary>
            /// Псевдоним, обозначающий расстояние между обьектами
            /// </summary>
            public const string AliasRanking = "sRanking";

            /// <summary>
            /// Псевдоним, обозначающий дочерние объекты
            /// </summary>
            public const string AliasChildren = "children";

            /// <summary>
            /// Псевдоним, обозначающий дочерние связи
            /// </summary>
            public const string AliasChildLinks = "childlinks";
        }

        /// <summary>
        /// Класс, содержит константы для обозначения блоков
        /// </summary>
        public static class Blocks
        {
            /// <summary>
            /// Имя блока с условиями где-либо в сложной иерархии ("накопительный блок")
            /// </summary>
            public const string AppropriateObjectsTermBlockName = "ApprObjectsTerms";

            /// <summary>
            /// Имя блока для cte
            /// </summary>
            public const string MainTermBlock = "MainTermBlock";

            /// <summary>
            /// Тип блока cte
            /// </summary>
            public const string CteTermBlock = "сteTB:";
        }

        /// <summary>
        /// Класс, содержит константы для обозначения запросов
        /// </summary>
        public static class Joins
        {
            /// <summary>
            /// Имя присоединения к результирующей таблице
            /// </summary>
            public const string ResultsJoinName = "ResultsJoin";
        }

        /// <summary>
        /// Класс содержит константы для простых иерархий
        /// </summary>
        public static class SimpleHierarchy
        {
            #region Константы для полей

            /// <summary>
            /// Класс содержит константы для полей
            /// </summary>
            public static class Fields
            {
                /// <summary>
                /// Имя поля первичного ключа
                /// </summary>
                public const string RefPK = "Ref_s_PK";

                /// <summary>
                /// Имя поля, содержащего идентификатор объекта
                /// </summary>
                public const string RefObjectId = "Ref_s_ObjectID";

                /// <summary>
                /// Имя поля, содержащего информацию о глубине
                /// </summary>
                public const string Level = "Level";

                /// <summary>
                /// Имя поля, содержащего объект на текущем уровне
                /// </summary>
                public const string LevelObject = "LevelObject";

                /// <summary>
                /// Имя поля, содержащего идентификатор дочернего объекта для соотвествующей связи
                /// </summary>
                public const string Ref_ChildID = "Ref_ChildID";

                /// <summary>
                /// Имя поля, содержащего идентификатор родительского объекта для связи
                /// </summary>
                public const string RefParentId = "Ref_s_ParentID";

                /// <summary>
                /// Имя поля, содержащего информацию о найденном объекте
                /// </summary>
                public const string ParentFound = "ParentFound";
            }

            #endregion

            #region Константы для таблиц

            /// <summary>
            /// Класс, содержит константы для обозначения таблиц
            /// </summary>
            public static class Tables
            {
                /// <summary>
                /// Имя таблицы, содержащей уровни
                /// </summary>
                public const string LevelObjects = "LevelObjects";

                /// <summary>
                /// Имя таблицы, содержащей полную информацию об уровнях
                /// </summary>
                public const string LevelObjectsJoin = "LevelObjectsJoin";

                /// <summary>
                /// Имя таблицы, содержащей уровни без дублирующихся записей
                /// </summary>
                public const string DistinctLevelObjects = "DistinctLevelObjects";

                /// <summary>
                /// Имя таблицы, содержащей полную информацию об уровнях без дублирующихся записей
                /// </summary>
                public const string DistinctLevelObjectsJoin = "DistinctLevelObjectsJoin";

                /// <summary>
                /// Имя таблицы, содержащей данные об уровнях, полученные в ходе раскрытия структуры
                /// </summary>
                public const string SubQuery = "SubQuery";
            }

            #endregion
        }
    }
}
