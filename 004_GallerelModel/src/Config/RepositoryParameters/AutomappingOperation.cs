/*
 * Two flags: whether automapping may create items and whether it may update them.
 */
namespace Gallerel.Model.Config.RepositoryParameters;

public class AutomappingOperation
{
    public bool Create { get; set; }

    public bool Update { get; set; }
}
