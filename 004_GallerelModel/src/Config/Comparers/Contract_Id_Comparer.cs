/*
 * Binds Standard_Id_Comparer to Contract items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Contract_Id_Comparer : Standard_Id_Comparer<Model.Config.Contract>
{
}
