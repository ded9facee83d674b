/*
 * Holds shared error message texts and the names of two query commands, GetProductData and
 * GetMaxBorrowTime, kept in one place.
 */
namespace FnoLineItemData
{
    public class LicenseManagementCommons
    {
        public static string ErrorMaxBorrowTimeNotConfigured = "ERROR: max borrow time is not configured.";
        public static string ErrorMaxBorrowTimeIsEmpty = "ERROR: max borrow time is empty.";
        public static string ErrorInvalidRequest = "ERROR: invalid request";
        public static string ErrorCouldNotReadTrustedStorage = "ERROR: could not read trusted storage.";

        /// <summary>
        /// Declared const, so these names are compiled into any code that uses them.
        /// </summary>
        public const string GetProductDataQueryCommand = "GetProductData";
        public const string MaxBorrowTimeQueryCommand = "GetMaxBorrowTime";
    }
}
