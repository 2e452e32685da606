namespace Gallerel.Model.Config;

/// <summary>
/// The number of events a group must have: From..To (To 0: no upper limit; 0..0: any number).
/// </summary>
[Serializable]
public class GroupCountFilter
{
    public int From { get; set; }
    public int To { get; set; }
}
