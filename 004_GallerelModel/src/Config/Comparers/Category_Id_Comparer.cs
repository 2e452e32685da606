/*
 * Binds Standard_Id_Comparer to Category items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Category_Id_Comparer : Standard_Id_Comparer<Model.Config.Category>
{
}
