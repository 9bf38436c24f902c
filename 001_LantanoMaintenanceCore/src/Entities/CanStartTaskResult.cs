/*
 * Decodes a service row's Result code into a success flag and, for failures, a localized message
 * explaining the refusal.
 */
using System.Xml.Linq;

namespace Lantano.Maintenance.Core.Entities
{
    public class CanStartTaskResult
    {
        public CanStartTaskResult(XElement row)
        {
            int result = row.AttributeAsInt("Result");
            Success = result == 0;
            if (Success)
                return;

            // Codes 1 to 6 select the message, and any other non-zero code fails with Message left
            // null.
            switch (result)
            {
                case 1:
                    // Code 1 puts the row's Component into the message.
                    Message = string.Format(CoreUtils.LocalizedStrings.CannotStartDiffCatTasks, row.AttributeAsString("Component"));
                    break;
                case 2:
                    // Code 2 fills the message with the row's DocNo and its StartDate, as
                    // formatted by AttributeAsDateTimeString.
                    Message = string.Format(CoreUtils.LocalizedStrings.CannotStartTaskSooner, row.AttributeAsString("DocNo"), row.AttributeAsDateTimeString("StartDate"));
                    break;
                case 3:
                    Message = CoreUtils.LocalizedStrings.FinishPreviousBeforeTaskStart;
                    break;
                case 4:
                    Message = CoreUtils.LocalizedStrings.TaskAlreadyStarted;
                    break;
                case 5:
                    Message = CoreUtils.LocalizedStrings.StartedBySomeoneElse;
                    break;
                case 6:
                    Message = CoreUtils.LocalizedStrings.StartMainTranFirst;
                    break;
            }
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }
    }
}
