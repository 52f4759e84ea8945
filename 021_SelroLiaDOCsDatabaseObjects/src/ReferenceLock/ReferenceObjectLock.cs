/*
 * Holds a monitor on the given object from construction until Dispose, throwing
 * InvalidOperationException if the monitor is not taken within 30 seconds. Dispose releases it
 * once; later calls do nothing. Monitor.Exit requires the acquiring thread.
 */
using System;
using System.Threading;

namespace SelroLia.DOCs.DatabaseObjects.ReferenceLock;

public sealed class ReferenceObjectLock : IDisposable
{
    #region Private fields

    private object _syncObject;

    #endregion

    #region Public methods

    public ReferenceObjectLock(object syncObject)
    {
        if (!Monitor.TryEnter(syncObject, TimeSpan.FromSeconds(30)))
        {
            throw new InvalidOperationException("deadlock");
        }

        _syncObject = syncObject;
    }

    #endregion

    #region IDisposable Members

    public void Dispose()
    {
        if (_syncObject != null)
        {
            Monitor.Exit(_syncObject);
            _syncObject = null;
        }
    }

    #endregion IDisposable Members
}
