using FlexNet;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// The library's last error with the texts shown for it: the main message and the detail.
    /// </summary>
    public class ErrorMessageContainer
    {
        public ActivationError ActivationError { get; set; }

        public string ErrorMessage { get; set; }

        public string DetailedErrorMessage { get; set; }
    }
}
