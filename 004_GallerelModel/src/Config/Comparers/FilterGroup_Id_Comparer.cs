/*
 * Binds Standard_Id_Comparer to FilterGroup items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class FilterGroup_Id_Comparer : Standard_Id_Comparer<Model.Config.FilterGroup>
{

}
