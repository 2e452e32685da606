/*
 * Binds Standard_Id_Comparer to CustomValue items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class CustomValue_Id_Comparer : Standard_Id_Comparer<Model.Config.CustomValue>
{
}
