/*
 * Exposes the inherited Standard_Id_Comparer equality and hashing for endpoints through virtual
 * methods that subclasses can override.
 */
namespace Gallerel.Model.Config.Comparers;

public class EndPoint_Id_Comparer : Standard_Id_Comparer<Model.Config.EndPoint>
{
    public virtual bool Equals(Model.Config.EndPoint x, Model.Config.EndPoint y)
    {
        return base.Equals(x, y);
    }

    public virtual int GetHashCode(Model.Config.EndPoint obj)
    {
        return base.GetHashCode(obj);
    }
}
