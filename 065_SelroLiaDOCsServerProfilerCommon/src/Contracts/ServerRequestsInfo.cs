/*
 * Defines the operations and field kinds used to build filter predicates, and ServerRequestsInfo,
 * a trace data source of ServerRequestInfo. ServerRequestsInfo forwards sorting, filtering, value
 * and distinct-value lookups, detail loading, backup and export to its Database member.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public enum PredicateOperation
    {
        Unknown = 0,
        Equals = 1,
        Like = 2,
        Starts = 3,
        Between = 4
    }

    public enum PredicateType
    {
        None = 0,
        RequestName = 1,
        ClientViewName = 2,
        Queries = 3,
        Duration = 4,
        Time = 5,
    }

    public sealed class ServerRequestsInfo : TraceDataSource<ServerRequestInfo>
    { 
        /// <summary>
        /// Exposes the database's own list, so changes made through it act on the live filter set.
        /// </summary>
        public List<Predicate> Predicates => Database._predicates;

        public void AddSorting(string direction, params string[] fields)
        {
            Database.AddSorting(direction, fields);
        }

        public void AddPredicate(Predicate predicate)
        {
            Database.AddPredicate(predicate);
        }

        public void RemovePredicate(Predicate predicate)
        {
            Database.RemovePredicate(predicate);
        }

        public List<T> GetValuesList<T>(string fieldName)
        {
            return Database.GetValuesList<T>(fieldName);
        }

        public List<string> GetDistinctList(string fieldName)
        {
            return Database.GetDistinctList<string>(fieldName);
        }

        public System.Threading.Tasks.ValueTask<ServerRequestInfo> GetDataAsync(ServerRequestInfo serverRequest)
        {
            return Database.GetDataAsync(serverRequest);
        }

        /// <summary>
        /// Backup and Export do nothing when Database is null, while the other members call it
        /// directly.
        /// </summary>
        public void Backup(string path)
        {
            Database?.Backup(path);
        }

        public void Export(string path)
        {
            Database?.Export<ServerRequestInfo>(path);
        }
    }
}
