/*
 * Binds Standard_Id_Comparer to AutoHealing items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class AutoHealing_Id_Comparer : Standard_Id_Comparer<Model.Config.AutoHealing>
{
}
