namespace IBSS.Libraries.Utils.Extensions
{
    /// <summary>
    /// Gives an example of a request or response type, for the API's description.
    /// </summary>
    public interface IExampleProvider<T>
    {
        T GetExample();
    }
}
