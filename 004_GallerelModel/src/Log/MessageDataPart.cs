namespace Gallerel.Model.Log;

/// <summary>
/// A part of a logged message's data, as a search result carries it.
/// </summary>
[Serializable]
public class MessageDataPart
{
}
