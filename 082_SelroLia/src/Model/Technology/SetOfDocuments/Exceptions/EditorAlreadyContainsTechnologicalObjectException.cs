/*
 * An exception that only carries a caller-supplied message, optionally wrapping the causing
 * exception, adding no fields or behaviour of its own.
 */
using System;

namespace SelroLia.Model.Technology.SetOfDocuments.Exceptions;

public class EditorAlreadyContainsTechnologicalObjectException : Exception
{
  public EditorAlreadyContainsTechnologicalObjectException( string message ) : base( message ) { }
  /// <summary>
  /// Passing the cause to the base constructor exposes it through InnerException with its own stack
  /// trace.
  /// </summary>
  public EditorAlreadyContainsTechnologicalObjectException( string message, Exception innerException ) : base( message, innerException ) { }
}
