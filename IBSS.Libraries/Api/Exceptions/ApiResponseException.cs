using System;

namespace IBSS.Libraries.Api.Exceptions
{
    /// <summary>
    /// A call that did not succeed, with what it answered.
    /// </summary>
    public class ApiResponseException : Exception
    {
        public ApiResponseException(ApiResponse response) : base(response.Exception?.Message ?? $"The call answered {(int)response.StatusCode} {response.StatusCode}", response.Exception)
        {
            Response = response;
        }

        public ApiResponse Response { get; }
    }
}
