namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Permission class objects for equal/not equal
    /// </summary>
    public class Permission_Id_Comparer : Standard_Id_Comparer
    {
    }
}
