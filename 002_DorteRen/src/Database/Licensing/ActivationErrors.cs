/*
 * Holds fixed user-facing messages for activation and licensing failures as static string fields.
 */
namespace DorteRen.Database.Licensing
{
    public class ActivationErrors
    {
        public ActivationErrors()
        {

        }

        /// <summary>
        /// The fields are static, so callers read the text through the class name, and the empty
        /// constructor adds nothing to them.
        /// </summary>
        public static string INVALIDFILE = "Activation file is not valid.  Please try the activation process again or contact support.";
        public static string TRIALALREADYACTIVATED = "You may not reactivate a server that has already had a trial.  Please contact your sales representative for an extension.";
        public static string USERNOTEXIST = "The username or password you have entered is incorrect, please reenter them or contact support.";
        public static string LICENSEUNAUTH = "This system is no longer authorized to run the software.  Please contact your sales representative.";
        public static string CUSTOMERERROR = "Internal error updating customer record.  Please contact support.";
        public static string UNKNOWNERROR = "An unknown internal error occurred.  Please contact support.";
    }
}
