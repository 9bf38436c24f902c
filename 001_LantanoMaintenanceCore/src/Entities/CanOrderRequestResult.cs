/*
 * Maps a service result row to success when Result is 0. Code 1 adds a localized message naming
 * the row's State, and any other code fails with no message.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class CanOrderRequestResult
    {
        public CanOrderRequestResult(XElement row)
        {
            int result = row.AttributeAsInt("Result");
            Success = result == 0;
            if (!Success && result == 1)
                Message = string.Format(CoreUtils.LocalizedStrings.CannotStartTaskInState, row.AttributeAsString("State"));
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }
    }
}
