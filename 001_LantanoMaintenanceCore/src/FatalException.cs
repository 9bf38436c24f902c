using System;

namespace Lantano.Maintenance.Core
{
    /// <summary>
    /// An error after which the session cannot go on; CoreUtils.HandleException then sets
    /// IsReturningToRoot.
    /// </summary>
    public class FatalException : Exception
    {
        public FatalException(string message) : base(message)
        {
        }
    }
}
