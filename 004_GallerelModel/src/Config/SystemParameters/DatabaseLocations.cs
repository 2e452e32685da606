/*
 * A list of database configurations together with the Order of the one deployed last.
 */
using System.Collections.Generic;

namespace Gallerel.Model.Config.SystemParameters;

public class DatabaseLocations
{
    public List<DatabaseConfiguration> Configurations { get; set; }

    public int LastOrderDeployed { get; set; }
}
