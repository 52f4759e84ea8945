// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll): the
// summary information stream of a package, by property id (9 = package code).
using System;
using System.Collections.Generic;

namespace WindowsInstaller
{
    public interface SummaryInfo
    {
        object this[int Pid] { get; set; }
        void Persist();
    }

    internal class SummaryInfoClass : SummaryInfo
    {
        readonly MsiPackage _package;
        readonly int _updateCount;
        readonly Dictionary<int, string> _pending = new Dictionary<int, string>();

        public SummaryInfoClass(MsiPackage package, int updateCount)
        {
            _package = package;
            _updateCount = updateCount;
        }

        public object this[int Pid]
        {
            get
            {
                string value;
                if (_pending.TryGetValue(Pid, out value) || _package.Summary.TryGetValue(Pid, out value))
                    return value;
                return null;
            }
            set
            {
                if (!_pending.ContainsKey(Pid) && _pending.Count >= _updateCount)
                    throw new InvalidOperationException("Summary information was opened for " + _updateCount + " updates.");
                _pending[Pid] = Convert.ToString(value);
            }
        }

        public void Persist()
        {
            foreach (var item in _pending)
                _package.Summary[item.Key] = item.Value;
            _pending.Clear();
        }
    }
}
