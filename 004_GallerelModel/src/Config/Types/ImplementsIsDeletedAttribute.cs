using System;

namespace Gallerel.Model.Config.Types;

/// <summary>
///     Marks that a class implements IsDeleted property
///     Used for NonStandard None
/// </summary>
public class ImplementsIsDeletedAttribute : Attribute
{
}
