/*
 * Exception filter that turns an unhandled Web API action exception into a collection-json error
 * response and logs it through log4net with the request URI. An HttpException keeps its own status
 * code. Exact types listed in Mappings get the mapped code. UserNotAllowedException gets a fixed
 * 401 without logging. Anything else becomes a 500 carrying the exception message.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebApi.Exceptions;
using log4net;
using System.Web;

namespace Gallerel.WebApi.Filters
{
    public class ExceptionHandlerFilter : ExceptionFilterAttribute
    {
        internal static readonly ILog log = LogManager.GetLogger("WebAPI - unhandled exceptions logger");

        public ExceptionHandlerFilter()
        {
            // Lookup uses exception.GetType(), so keys match exact types only.
            // ArgumentNullException needs its own entry, and a subclass such as
            // ArgumentOutOfRangeException is not matched by the ArgumentException entry; it falls
            // through to 500.
            this.Mappings = new Dictionary<Type, HttpStatusCode>()
            {
                { typeof(ArgumentNullException), HttpStatusCode.BadRequest },
                { typeof(ArgumentException), HttpStatusCode.BadRequest },
                { typeof(ProductKeyInvalidException), HttpStatusCode.UpgradeRequired }
            };
        }

        /// <summary>
        /// Per-instance dictionary; the setter is private, but entries can still be added through
        /// the returned IDictionary.
        /// </summary>
        public IDictionary<Type, HttpStatusCode> Mappings { get; private set; }

        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // With no exception set, the response is left untouched.
            if (actionExecutedContext.Exception != null)
            {
                var exception = actionExecutedContext.Exception;
                // HttpException is tested first, so it wins over any Mappings entry.
                var httpException = exception as HttpException;

                if (httpException != null)
                {
                    // Example: GetHttpCode 404 gives Code "404" and Title "NotFound", since the
                    // enum prints its member name.
                    var httpStatusCode = (HttpStatusCode) httpException.GetHttpCode();

                    var apiCollection = new Collection
                    {
                        Error = new Error
                        {
                            Code = ((int) httpStatusCode).ToString(),
                            Title = httpStatusCode.ToString(),
                            Message = exception.Message
                        }
                    };

                    // The log message is the request URI, with the exception attached for its
                    // details.
                    log.Error(actionExecutedContext.Request.RequestUri.AbsoluteUri ?? string.Empty, actionExecutedContext.Exception);
                    actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(httpStatusCode, new ApiCollection() { Collection = apiCollection });
                }
                else if (this.Mappings.ContainsKey(exception.GetType()))
                {
                    var httpStatusCode = this.Mappings[exception.GetType()];

                    var apiCollection = new Collection
                    {
                        Error = new Error
                        {
                            Code = ((int) httpStatusCode).ToString(),
                            Title = httpStatusCode.ToString(),
                            Message = exception.Message
                        }
                    };

                    log.Error(actionExecutedContext.Request.RequestUri.AbsoluteUri ?? string.Empty, actionExecutedContext.Exception);
                    actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(httpStatusCode, new ApiCollection() { Collection = apiCollection });
                }
                else if (exception is UserNotAllowedException)
                {
                    var apiCollection = new Collection
                    {
                        Error = new Error
                        {
                            Code = "401",
                            Title = "Unauthorized",
                            Message = "You do not have access."
                        }
                    };

                    actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.Unauthorized, new ApiCollection() { Collection = apiCollection });
                }
                else
                {
                    // Fallback for every other exception; the body carries the raw exception
                    // message.
                    var apiCollection = new Collection
                    {
                        Error = new Error
                        {
                            Code = "500",
                            Title = "Internal Server Error",
                            Message = exception.Message
                        }
                    };

                    log.Error(actionExecutedContext.Request.RequestUri.AbsoluteUri ?? string.Empty, actionExecutedContext.Exception);
                    actionExecutedContext.Response = actionExecutedContext.Request.CreateResponse(HttpStatusCode.InternalServerError, new ApiCollection() { Collection = apiCollection });
                }
            }
        }
    }
}
