// ReSharper disable CheckNamespace

namespace Gallerel.Model.Config;

/// <summary>
/// Stored as a single byte.
/// </summary>
public enum StylesheetTemplateType : Byte
{
    XSLT = 0,
    Liquid = 1
}
