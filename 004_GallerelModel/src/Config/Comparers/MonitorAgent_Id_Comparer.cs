namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two MonitorAgent class objects for equal/not equal
/// </summary>
public class MonitorAgent_Id_Comparer: Standard_Id_Comparer
{
}
