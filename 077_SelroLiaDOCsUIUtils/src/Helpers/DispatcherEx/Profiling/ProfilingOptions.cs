/*
 * Immutable profiler settings: a save callback, an error callback, and an auto-save count and
 * period, each readonly and set once by the constructor; the factory hands OnError to the executor
 * and SaveAction to the profiler.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// Свойства профилировщика
    /// </summary>
    public class ProfilingOptions
    {
        public readonly Action<string> SaveAction;
        public readonly Action<Exception> OnError;
        public readonly int AutoSaveCountAfterStart;
        public readonly TimeSpan AutoSavePeriod;

        public ProfilingOptions(Action<string> saveAction, Action<Exception> onError, int autoSaveCountAfterStart, TimeSpan autoSavePeriod)
        {
            SaveAction = saveAction;
            OnError = onError;
            AutoSaveCountAfterStart = autoSaveCountAfterStart;
            AutoSavePeriod = autoSavePeriod;
        }
    }
}
