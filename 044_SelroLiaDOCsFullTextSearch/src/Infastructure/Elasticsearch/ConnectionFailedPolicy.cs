/*
 * Runs a delegate against the search server and retries it only when an
 * ElasticsearchClientException wraps a WebException whose status is ConnectFailure; any other
 * exception passes through unchanged. The number of retries is capped by the permitted count and,
 * when a sleep sequence is given, also by how many items it has; each item is the pause before the
 * next attempt. When retries run out, the last connection failure is wrapped in
 * ConnectionFailedException.
 */
using Elasticsearch.Net;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SelroLia.DOCs.FullTextSearch.Domain.Services.Searching;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    public class ConnectionFailedPolicy
    {
        private int _permittedRetryCount;

        private readonly IEnumerable<TimeSpan> _sleepDurationsEnumerable;

        /// <summary>
        /// Allows one retry after a two-second pause: a failed first call sleeps 2 s and tries
        /// again, and a second failure throws.
        /// </summary>
        public static ConnectionFailedPolicy Default()
        {
            return new ConnectionFailedPolicy(1, new[] {TimeSpan.FromSeconds(2)});
        }

        /// <summary>
        /// With the default arguments no retry is made, so the first connection failure is wrapped
        /// and thrown at once.
        /// </summary>
        public ConnectionFailedPolicy(int permittedRetryCount = 0,
            IEnumerable<TimeSpan> sleepDurationsEnumerable = null)
        {
            _permittedRetryCount = permittedRetryCount;
            _sleepDurationsEnumerable = sleepDurationsEnumerable;
        }

        /// <summary>
        /// Reuses the generic path by wrapping the action in a function that returns true.
        /// </summary>
        public void Execute(Action action)
        {
            Execute(() =>
            {
                action();
                return true;
            });
        }

        public T Execute<T>(Func<T> func)
        {
            var retryCount = 0;

            using (var sleepDurationsEnumerator = _sleepDurationsEnumerable?.GetEnumerator())
            {
                while (true)
                {
                    try
                    {
                        return func();
                    }
                    catch (ElasticsearchClientException exception) when (IsCausedByConnectionFailture(exception))
                    {
                        // The count is checked first, so MoveNext is only called while a retry is
                        // still permitted; a sleep sequence shorter than the count ends retries
                        // early.
                        if (retryCount >= _permittedRetryCount
                            || (_sleepDurationsEnumerable != null && !sleepDurationsEnumerator.MoveNext()))
                        {
                            throw new ConnectionFailedException(Texts.FailedToConnectToFullTextSearchServerError,
                                exception);
                        }
                    }

                    retryCount++;

                    // With no sleep sequence the enumerator is null and the wait is zero, so the
                    // retry follows immediately; non-positive durations also skip the sleep.
                    var sleepDuration = sleepDurationsEnumerator?.Current ?? TimeSpan.Zero;
                    if (sleepDuration > TimeSpan.Zero)
                        Thread.Sleep(sleepDuration);
                }
            }
        }

        private static bool IsCausedByConnectionFailture(ElasticsearchClientException exception)
        {
            return exception.InnerException is WebException webException &&
                   webException.Status == WebExceptionStatus.ConnectFailure;
        }
    }
}
