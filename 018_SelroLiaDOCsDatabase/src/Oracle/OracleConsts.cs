namespace SelroLia.DOCs.Database.Oracle
{
    public static class OracleConsts
    {
        /// <summary>
        /// Enum member names are used as hint text, so their spelling matters.
        /// </summary>
        public enum Hints
        {
            ORDERED,
        }

        public static class Workarounds
        {
            /// <summary>
            /// За мерилами cloud сервера +X(12c) & <b> -X(21c)</b> начиная с версии БД 21c для создания функции зависимых только от текущей БД необходимо использовать режим совместимости существующих функций, что будет пресечено Oracle DBA в будущих версиях.
            /// <para> Выдержка из журнала вывода для Oracle 21c </para>
            /// <b> ORA-65096: invalid common user or role name </b>
            /// <para> Данное ключевое слово упоминается в документации Ораклов PL/SQL Language Reference</para>
            /// <para> _ORACLE_SCRIPT=true позволяет отключить наследование, отсекая активность (доступ ко всем БД в рамках Oracle сервера) всех процедур. </para>
            /// </summary>
            /// <remarks>
            /// Не влечено в объект Sql-запроса, так как не ясен характер работы данного оператора в <b>будущих</b> версиях Oracle
            /// </remarks>
            public const string Fix_Oracle21c_Ora65096 = "alter session set \"_ORACLE_SCRIPT\"=true";
        }
    }
}
