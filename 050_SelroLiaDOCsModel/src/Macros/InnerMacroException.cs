using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Macros;

/// <summary>
/// Исключение, выбрасываемое при невыполнении макроса во внутреннем макросе, вызванном при помощи макросостроки.
/// </summary>
[Serializable]
public sealed class InnerMacroException : Exception
{
    /// <summary>
    /// Reuses the inner message; a null innerException throws NullReferenceException before the
    /// base constructor runs.
    /// </summary>
    internal InnerMacroException(Exception innerException)
        : base(innerException.Message, innerException)
    {
    }

    /// <summary>
    /// Deserialization constructor; without it, serialized instances cannot be rebuilt.
    /// </summary>
    internal InnerMacroException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
    }
}
