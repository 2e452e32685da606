namespace Gallerel.Model.Config;

/// <summary>
/// States of an auto-healing run, from idle to success or error.
/// </summary>
public enum AutoHealingState
{
    IDLE,
    PENDING,
    SUCCESFUL,
    ERROR
}
