namespace Gallerel.Model.Config.Comparers
{
    /// <summary>
    /// Compare two MessageType class objects for equal/not equal
    /// </summary>
    public class MessageType_Id_Comparer : Standard_Id_Comparer
    {
    }
}
