/*
 * Signals a failed Teams request; TeamsClient rethrows Graph and network errors as this exception.
 */
using System;

namespace Solvivia.SiliconCore.TeamsIntegration
{
    [Serializable]
    public class NoInternetException : Exception
    {
        public NoInternetException() : base(String.Format("Could not connect to teams. Your internet status may have changed. Please check your internet and reconnect to teams!"))
        { }
    }
}
