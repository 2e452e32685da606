namespace Gallerel.Model.Config;

/// <summary>
/// Text encodings; 7 to 98 have no name here.
/// </summary>
public enum MessageEncodingType
{
    None = 0,
    UTF8 = 1,
    UTF16 = 2,
    ASCII = 3,
    Windows1252 = 4,
    ISO8859_1 = 5,
    EBCDIC = 6,
    MaxPredefinedConstant = 99
}
