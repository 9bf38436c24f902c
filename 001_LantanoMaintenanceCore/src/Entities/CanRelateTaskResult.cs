/*
 * Maps the Result attribute of a service row to a success flag and, on failure, a localized
 * message chosen by the code.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Xml.Linq;

    public class CanRelateTaskResult
    {
        public CanRelateTaskResult(XElement row)
        {
            int result = row.AttributeAsInt("Result");

            // Result 0 is the only success value, and every other code counts as a failure.
            this.Success = result == 0;

            if (this.Success)
                return;

            // Codes 1 to 6 each pick one message, and only code 1 fills in the row's Component. A
            // code outside that range fails with Message left null.
            switch (result)
            {
                case 1:
                    this.Message = string.Format(CoreUtils.LocalizedStrings.DifferentCoactionCat, row.AttributeAsString("Component"));
                    break;
                case 2:
                    this.Message = CoreUtils.LocalizedStrings.DifferentCoactionApprove;
                    break;
                case 3:
                    this.Message = CoreUtils.LocalizedStrings.DifferentCoactionAttendance;
                    break;
                case 4:
                    this.Message = CoreUtils.LocalizedStrings.TaskAlreadyStarted;
                    break;
                case 5:
                    this.Message = CoreUtils.LocalizedStrings.StartTaskDirectly;
                    break;
                case 6:
                    this.Message = CoreUtils.LocalizedStrings.CannotUseAsCoactionTask;
                    break;
            }
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }
    }
}
