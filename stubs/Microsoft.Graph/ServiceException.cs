// Stand-in for Microsoft.Graph.ServiceException and Error (Microsoft.Graph.Core; see Entities.cs for
// why): what every failed Graph request throws, with the HTTP status and Graph's error code.
using System;
using System.Net;

namespace Microsoft.Graph
{
    public class Error
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public override string ToString() => $"Code: {Code}\r\nMessage: {Message}";
    }

    public class ServiceException : Exception
    {
        public ServiceException(Error error, HttpStatusCode statusCode, Exception innerException = null)
            : base($"Status Code: {statusCode}\r\n{error}", innerException)
        {
        }
    }
}
