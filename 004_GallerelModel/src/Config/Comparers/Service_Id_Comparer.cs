namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Service class objects for equal/not equal
    /// </summary>
    public class Service_Id_Comparer : Standard_Id_Comparer
    {
    }
}
