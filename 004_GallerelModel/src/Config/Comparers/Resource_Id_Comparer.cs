namespace Gallerel.Model.Config.Comparers;

/// <summary>
/// Compare two Resource class objects for equal/not equal
/// </summary>
public class Resource_Id_Comparer : Standard_Id_Comparer
{
}
