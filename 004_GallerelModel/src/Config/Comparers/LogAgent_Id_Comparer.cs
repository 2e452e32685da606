namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two LogAgent class objects for equal/not equal
    /// </summary>
    public class LogAgent_Id_Comparer : Standard_Id_Comparer
    {
    }
}
