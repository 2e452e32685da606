/*
 * Binds Standard_Id_Comparer to ActiveDirectoryGroup without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class ActiveDirectoryGroup_Id_Comparer : Standard_Id_Comparer<Model.Config.ActiveDirectoryGroup>
{
}
