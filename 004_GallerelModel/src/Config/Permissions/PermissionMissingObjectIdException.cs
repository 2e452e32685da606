/*
 * Declares an exception whose three constructors pass their arguments unchanged to the base
 * Exception.
 */
using System;

namespace Gallerel.Model.Config.Permissions;

public class PermissionMissingObjectIdException : Exception
{
  public PermissionMissingObjectIdException() : base() { }

  public PermissionMissingObjectIdException(string message) : base(message) { }

  /// <summary>
  /// The causing exception is kept as InnerException.
  /// </summary>
  public PermissionMissingObjectIdException(string message, Exception inner) : base(message, inner) { }
}
