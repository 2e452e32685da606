namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two System class objects for equal/not equal
    /// </summary>
    public class System_Id_Comparer : Standard_Id_Comparer
    {
    }
}
