/*
 * Maps integer positions to RepositoryTypes. SortedList keeps the keys in ascending order and
 * rejects a duplicate key on Add.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.RepositoryParameters;

public class RepositoryTypesOrder
{
    /// <example>
    ///     Use RepositoryTypes enum for positions
    /// </example>
    public SortedList<int, RepositoryTypes> Order { get; set; }
}
