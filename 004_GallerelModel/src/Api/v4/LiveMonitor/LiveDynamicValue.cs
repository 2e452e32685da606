/*
 * Data holder pairing a resource dynamic value id with its current string value.
 */
namespace Gallerel.Model.Api.v4.LiveMonitor;

public class LiveDynamicValue
{
    public int ResourceDynamicValueId { get; set; }
    public string Value { get; set; }
}
