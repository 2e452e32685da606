using Microsoft.AspNetCore.Builder;

namespace Gallerel.WebAPI.Middlewares
{
    public static class ApplicationBuilderExtensions
    {
        /// <summary>
        /// Adds the ETag middleware to the pipeline
        /// </summary>
        public static void UseETagger(this IApplicationBuilder app)
        {
            app.UseMiddleware<ETagMiddleware>();
        }
    }
}
