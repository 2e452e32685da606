namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two TransportContract class objects for equal/not equal
    /// </summary>
    public class TransportContract_Id_Comparer : Standard_Id_Comparer
    {
    }
}
