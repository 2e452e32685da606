namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two User class objects for equal/not equal
    /// </summary>
    public class User_Id_Comparer : Standard_Id_Comparer
    {
    }
}
