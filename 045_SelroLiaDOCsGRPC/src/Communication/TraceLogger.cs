/*
 * gRPC logger that forwards only error messages to registered callbacks, while debug, info and
 * warning calls are dropped. Instance is shared, and ForType creates loggers that share its
 * callback list, so a callback added to Instance also receives the output of the per-type loggers.
 */
namespace SelroLia.DOCs.GRPC.Communication;

using System.Globalization;

using global::Grpc.Core.Logging;

internal sealed class TraceLogger : ILogger
{
    private const string DateTimeFormatString = "MMdd HH:mm:ss.ffffff";

    public static TraceLogger Instance { get; } = new("DOCs");

    private readonly string _type;
    private readonly Type? _forType;
    private readonly string _forTypeString;
    private readonly List<Action<string>> _loggers;

    private TraceLogger(string type, Type? forType = null, List<Action<string>>? loggers = null)
    {
        _type = type;
        _forType = forType;
        _loggers = loggers ?? [];

        if (forType != null)
        {
            var classNamespace = forType.Namespace ?? string.Empty;
            if (classNamespace.Length > 0)
            {
                classNamespace += ".";
            }
            // Namespace and name followed by a space, or only the name and a space for a type
            // without a namespace.
            _forTypeString = classNamespace + forType.Name + " ";
        }
        else
        {
            _forTypeString = string.Empty;
        }
    }

    public void AddLogger(Action<string> logMethod)
    {
        if (logMethod == null)
        {
            throw new ArgumentNullException(nameof(logMethod));
        }

        // The same delegate is registered once, and repeated adds are ignored.
        if (!_loggers.Contains(logMethod))
        {
            _loggers.Add(logMethod);
        }
    }

    private void Log(string severityString, string message)
    {
        // Null messages and messages that mention "native library" are discarded.
        if (message?.Contains("native library") ?? true)
        {
            return;
        }

        // With the Instance logger and message "x", the line reads like "DOCs - E0315
        // 14:02:07.123456 x"; per-type loggers insert "Ns.Type " before the message.
        var formattedString = _type + " - " + severityString + DateTime.Now.ToString(DateTimeFormatString, CultureInfo.InvariantCulture) + " " + _forTypeString + message;

        foreach (var logger in _loggers)
        {
            logger(formattedString);
        }
    }

    public ILogger ForType<T>()
    {
        // Asking for the type this logger already serves returns this logger instead of a new one.
        if (typeof(T) == _forType)
        {
            return this;
        }

        return new TraceLogger(_type, typeof(T), _loggers);
    }

    #region ILogger Members

    public void Debug(string message)
    {
    }

    public void Debug(string format, params object[] formatArgs)
    {
    }

    public void Info(string message)
    {
    }

    public void Info(string format, params object[] formatArgs)
    {
    }

    public void Warning(string message)
    {
    }

    public void Warning(string format, params object[] formatArgs)
    {
    }

    public void Warning(Exception exception, string message)
    {
    }

    public void Error(string message)
    {
        Log("E", message);
    }

    public void Error(string format, params object[] formatArgs)
    {
        Error(string.Format(format, formatArgs));
    }

    public void Error(Exception exception, string message)
    {
        // The exception text follows the message; a null exception leaves a trailing space.
        Error(message + " " + exception?.ToString());
    }

    #endregion
}
