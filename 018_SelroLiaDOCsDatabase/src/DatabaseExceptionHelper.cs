using System;
using System.Data.SqlClient;
using Npgsql;
using Oracle.ManagedDataAccess.Client;

namespace SelroLia.DOCs.Database
{
    public static class DatabaseExceptionHelper
    {
        /// <summary>
        /// Recognises a failed login per provider: SQL Server error 18456, Oracle ORA-01017, and
        /// PostgreSQL SQLSTATE 28P01 (invalid password).
        /// </summary>
        public static bool IsLoginFailedException(Exception e)
        {
            // ошибка для MS SQL
            if (e is SqlException sqlException
                && sqlException.Number == 18456) // Ошибка входа в систему. Ошибка входа.
            {
                return true;
            }

            // ошибка для Oracle
            if (e is OracleException oracleException
                && oracleException.Number == 1017) // Ошибка входа, неверные имя пользователя или пароль
            {
                return true;
            }

            // For PostgreSQL, both the exception itself and its inner exception are examined.
            if ((e as PostgresException ?? e.InnerException as PostgresException) is PostgresException postgresException
                && postgresException.SqlState == "28P01")
            {
                return true;
            }

            return false;
        }
    }
}
