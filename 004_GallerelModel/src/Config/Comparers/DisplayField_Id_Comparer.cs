/*
 * Binds Standard_Id_Comparer to DisplayField items without adding any members.
 */
namespace Gallerel.Model.Config.Comparers;

public class DisplayField_Id_Comparer : Standard_Id_Comparer<Model.Config.DisplayField>
{
}
