/*
 * Thrown by the TeamsClient constructor when Authenticated is false; being internal, outside
 * callers can catch it only as Exception.
 */
using System;

namespace Solvivia.SiliconCore.TeamsIntegration
{
    [Serializable]
    class NotAuthenticatedException : Exception
    {
        public NotAuthenticatedException() : base(String.Format("Cannot create TeamsClient if the ClientApplication is not authenticated. Please ensure the ClientApplication is Authenticated succesfully."))
        { }
    }
}
