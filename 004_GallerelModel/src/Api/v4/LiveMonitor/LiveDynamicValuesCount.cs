/*
 * Data holder giving, for one resource dynamic value id, how many values it has in total.
 */
namespace Gallerel.Model.Api.v4.LiveMonitor;

public class LiveDynamicValuesCount
{
    public int ResourceDynamicValueId { get; set; }
    public int TotalNumberOfValues { get; set; }
}
