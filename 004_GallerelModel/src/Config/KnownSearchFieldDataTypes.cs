namespace Gallerel.Model.Config;

/// <summary>
/// Data types of search fields, numbered from 1.
/// </summary>
public enum KnownSearchFieldDataTypes
{
    Text = 1,
    Integer = 2,
    LongInteger = 3,
    RealNumberWith2Decimals = 4,
    GUID = 5,
    Double = 6,
    DateTimeWithOffset = 7,
    BitwiseInteger = 8
}
