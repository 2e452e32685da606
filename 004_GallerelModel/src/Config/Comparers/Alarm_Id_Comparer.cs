/*
 * Binds Standard_Id_Comparer to Alarm items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class Alarm_Id_Comparer : Standard_Id_Comparer<Model.Config.Alarm>
{
}
