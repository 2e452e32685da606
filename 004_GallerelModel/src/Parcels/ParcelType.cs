namespace Gallerel.Model.Parcels.Types;

/// <summary>
/// The kinds of items that are exported to a file and imported from one (CONDITION holds systems,
/// CONDITIONGROUP contracts).
/// </summary>
public enum ParcelType
{
    USER,
    ROLE,
    INTEGRATION,
    SERVICE,
    ENDPOINT,
    MESSAGETYPE,
    CONDITION,
    CONDITIONGROUP,
    COUSTOMFIELD,
    COUSTOMMETADATA,
    LOGAGENT,
    ARTICLE
}
