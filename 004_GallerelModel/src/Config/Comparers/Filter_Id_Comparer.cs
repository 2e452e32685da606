/*
 * Binds Standard_Id_Comparer to Filter items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Filter_Id_Comparer : Standard_Id_Comparer<Model.Config.Filter>
{

}
