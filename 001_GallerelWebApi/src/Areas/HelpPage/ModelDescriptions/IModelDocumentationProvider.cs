using System;
using System.Reflection;

namespace Gallerel.WebApi.Areas.HelpPage.ModelDescriptions
{
    /// <summary>
    /// Describes how to find the documentation from the underlying provider
    /// </summary>
    public interface IModelDocumentationProvider
    {
        /// <summary>
        /// Get the documentation for the member specified
        /// </summary>
        /// <param name="member"><see cref="MemberInfo"/>.</param>
        /// <returns>The documentation for the member specified</returns>
        string GetDocumentation(MemberInfo member);

        /// <summary>
        /// Get the documentation for the type specified
        /// </summary>
        /// <param name="type"><see cref="Type"/>.</param>
        /// <returns>The documentation for the type specified</returns>
        string GetDocumentation(Type type);
    }
}
