using System;

namespace IBSS.Libraries.Utils.Extensions
{
    /// <summary>
    /// Marks a class that is not to be generated again (a written example of a type).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExcludeGenerationAttribute : Attribute
    {
    }
}
