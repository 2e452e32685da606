/*
 * Binds Standard_Id_Comparer to ArticleTag items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class ArticleTag_Id_Comparer : Standard_Id_Comparer<Model.Config.ArticleTag>
{
}
