/*
 * Bit flags for the item kinds that custom metadata can belong to, so a value can hold several
 * kinds.
 */
namespace Gallerel.Model.Config;

[Flags]
public enum CustomMetaDataRepositoryTypes
{
    None = 0,
    Integrations = 1,
    Services = 2,
    MessageTypes = 4,
    EndPoints = 8,
    Systems = 16,
    Contracts = 32,
    Resource = 64,
    Article = 128,
    Monitor = 256,
    View = 512,
    Policy = 1024,
    EventHandler = 2048,
    LogAgent = 4096,
    /// <summary>
    /// All is 63, the six flags from Integrations to Contracts; Resource and the later flags are
    /// not in it.
    /// </summary>
    All = Integrations | Services | MessageTypes | EndPoints | Systems | Contracts
}
