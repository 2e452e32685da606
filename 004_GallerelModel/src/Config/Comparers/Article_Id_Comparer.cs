/*
 * Binds Standard_Id_Comparer to Article items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Article_Id_Comparer : Standard_Id_Comparer<Model.Config.Article>
{
}
