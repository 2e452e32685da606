namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two SearchFieldLink class objects for equal/not equal
    /// </summary>
    public class SearchFieldLink_Id_Comparer : Standard_Id_Comparer
    {
    }
}
