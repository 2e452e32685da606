namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two Stylesheet class objects for equal/not equal
    /// </summary>
    public class Stylesheet_Id_Comparer : Standard_Id_Comparer
    {
    }
}
