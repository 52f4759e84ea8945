/*
 * Call context for model requests. Overloaded constructors set the timeout, cancellation token,
 * request handler and fault callback, and each one first runs the handler-and-callback
 * constructor. The fault callback is carried over to contexts linked from this one.
 */
using System;
using System.Threading;

using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Connection
{
  internal sealed class ModelCallContext : ClientCallContext
  {
    public ModelCallContext(TimeSpan timeout, RequestHandler handler = null, FaultCallback onFault = null) : this(handler, onFault)
    {
      OperationTimeout = timeout;
    }

    /// <summary>
    /// When timeoutCondition is false, the timeout argument is ignored and OperationTimeout keeps
    /// its base value.
    /// </summary>
    public ModelCallContext(TimeSpan timeout, bool timeoutCondition, RequestHandler handler = null, FaultCallback onFault = null) : this(handler, onFault)
    {
      if (timeoutCondition)
      {
        OperationTimeout = timeout;
      }
    }

    public ModelCallContext(TimeSpan timeout, CancellationToken token, bool timeoutCondition, RequestHandler handler = null, FaultCallback onFault = null) : this(handler, onFault)
    {
      if (timeoutCondition)
      {
        OperationTimeout = timeout;
      }

      CancellationToken = token;
    }

    public ModelCallContext(CancellationToken token, RequestHandler handler = null, FaultCallback onFault = null) : this(handler, onFault)
    {
      CancellationToken = token;
    }

    public ModelCallContext(TimeSpan timeout, CancellationToken token, RequestHandler handler = null, FaultCallback onFault = null) : this(handler, onFault)
    {
      OperationTimeout = timeout;
      CancellationToken = token;
    }

    public ModelCallContext(RequestHandler handler = null, FaultCallback onFault = null)
    {
      RequestHandler = handler;
      OnFault = onFault;
    }

    /// <summary>
    /// The setter is private, so only the constructors and CreateLinkedContext assign it.
    /// </summary>
    public FaultCallback OnFault { get; private set; }

    public override ClientCallContext CreateLinkedContext(int part, ClientCallMode mode)
    {
      // The cast throws InvalidCastException if the base returns another context type. Copying
      // OnFault sends the faults of each part to the same callback.
      ModelCallContext context = (ModelCallContext)base.CreateLinkedContext(part, mode);
      context.OnFault = OnFault;

      return context;
    }
  }
}
