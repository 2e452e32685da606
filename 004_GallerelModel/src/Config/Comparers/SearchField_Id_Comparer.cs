namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two SearchField class objects for equal/not equal
    /// </summary>
    public class SearchField_Id_Comparer : Standard_Id_Comparer<SearchField>
    {
    }
}
