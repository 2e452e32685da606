namespace Gallerel.Model.Config;

/// <summary>
/// Data types of metrics; 0 means undefined.
/// </summary>
public enum MetricDataTypes
{
    Undefined = 0,
    Integer = 1,
    Long = 2,
    UnsignedFloat = 3,
    Double = 4,
    DateTime = 5,
    String = 6,
    Boolean = 7,
    Decimal = 8
}
