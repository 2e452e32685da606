/*
 * Binds Standard_Id_Comparer to Integration items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Integration_Id_Comparer : Standard_Id_Comparer<Model.Config.Integration>
{
}
