/*
 * One database file placement: its Order, default data and log paths, and optional custom paths
 * for data, image data and index files.
 */
namespace Gallerel.Model.Config.SystemParameters;

public class DatabaseConfiguration
{
    public int Order { get; set; }

    public string DefaultPath { get; set; }

    public string DefaultPathLog { get; set; }


    /// <example>
    ///     C:/Data/ServiceLog_2022_11_30_T
    /// </example>
    public string CustomPathData { get; set; }


    /// <example>
    ///     M:/Data/ServiceLog_2022_11_30_T
    /// </example>
    public string CustomPathImagedata { get; set; }


    /// <example>
    ///     D:/Index/ServiceLog_2022_11_30_T
    /// </example>
    public string CustomPathIndex { get; set; }
}
