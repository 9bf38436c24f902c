/*
 * Turns a login verification reply element into a result with either the user's details or an
 * error message.
 */
namespace Lantano.Maintenance.Core.Entities
{
    using System.Xml.Linq;

    public class VerificationResult
    {
        public VerificationResult(XElement row)
        {
            Success = row.AttributeAsBool("Successed");
            // On success the user fields are read and Message stays null; on failure Message gets
            // the localized unknown-login text and the user fields stay null.
            if (Success)
            {
                UserID = row.AttributeAsString("UserID");
                UserName = row.AttributeAsString("UserName");
                UserLogin = row.AttributeAsString("UserLogin");
            }
            else
            {
                Message = CoreUtils.LocalizedStrings.UnknownLogin;
            }
        }

        public bool Success { get; private set; }

        public string Message { get; private set; }

        public string UserName { get; private set; }

        public string UserID { get; private set; }

        public string UserLogin { get; private set; }
    }
}
