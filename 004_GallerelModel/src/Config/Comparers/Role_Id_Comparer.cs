namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Role class objects for equal/not equal
    /// </summary>
    public class Role_Id_Comparer : Standard_Id_Comparer<Role>
    {
    }
}
