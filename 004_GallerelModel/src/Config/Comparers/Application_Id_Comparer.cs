/*
 * Binds Standard_Id_Comparer to Application items and adds no members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Application_Id_Comparer : Standard_Id_Comparer<Model.Config.Application>
{
}
