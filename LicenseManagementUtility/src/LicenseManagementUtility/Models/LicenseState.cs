/*
 * Defines the states a license can be in, with explicit numeric values from 0 to 17. Every member
 * carries two attributes that name resource keys in Properties.Resources. One key gives the
 * state's display description and the other its tooltip, so the text shown for a state comes from
 * the resource file rather than from the member name.
 */
using LicenseManagementUtility.Utils;
namespace LicenseManagementUtility.Models
{
    public enum LicenseState
    {
        /// <summary>
        /// Unknown is 0, which is the value of any LicenseState field or variable that has not been
        /// assigned.
        /// </summary>
        [LocalizedDescription("Unknown", typeof(Properties.Resources))]
        [LocalizedToolTip("UnknownTT", typeof(Properties.Resources))]
        Unknown = 0,

        /// <summary>
        /// The description key is the member name, and the tooltip key is that name with TT
        /// appended; both are literal strings, so renaming a member leaves its keys unchanged
        /// unless they are edited too.
        /// </summary>
        [LocalizedDescription("Disabled", typeof(Properties.Resources))]
        [LocalizedToolTip("DisabledTT", typeof(Properties.Resources))]
        Disabled = 1,

        [LocalizedDescription("Enabled", typeof(Properties.Resources))]
        [LocalizedToolTip("EnabledTT", typeof(Properties.Resources))]
        Enabled = 2,

        [LocalizedDescription("DeployedActivatable", typeof(Properties.Resources))]
        [LocalizedToolTip("DeployedActivatableTT", typeof(Properties.Resources))]
        DeployedActivatable = 3,

        [LocalizedDescription("Activated", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedTT", typeof(Properties.Resources))]
        Activated = 4,

        [LocalizedDescription("ActivatedElsewhere", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedElsewhereTT", typeof(Properties.Resources))]
        ActivatedElsewhere = 5,

        [LocalizedDescription("ActivatedElsewhereExpired", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedElsewhereExpiredTT", typeof(Properties.Resources))]
        ActivatedElsewhereExpired = 6,

        /// <summary>
        /// Because every value is written out, reordering the members keeps each state's number the
        /// same.
        /// </summary>
        [LocalizedDescription("ActivatedObsolete", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedObsoleteTT", typeof(Properties.Resources))]
        ActivatedObsolete = 7,

        [LocalizedDescription("ActivatedObsoleteUpgradeable", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedObsoleteUpgradeableTT", typeof(Properties.Resources))]
        ActivatedObsoleteUpgradeable = 8,

        [LocalizedDescription("Expired", typeof(Properties.Resources))]
        [LocalizedToolTip("ExpiredTT", typeof(Properties.Resources))]
        Expired = 9,

        [LocalizedDescription("Obsolete", typeof(Properties.Resources))]
        [LocalizedToolTip("ObsoleteTT", typeof(Properties.Resources))]
        Obsolete = 10,

        [LocalizedDescription("ObsoleteUpgradeable", typeof(Properties.Resources))]
        [LocalizedToolTip("ObsoleteUpgradeableTT", typeof(Properties.Resources))]
        ObsoleteUpgradeable = 11,

        [LocalizedDescription("Unidentified", typeof(Properties.Resources))]
        [LocalizedToolTip("UnidentifiedTT", typeof(Properties.Resources))]
        Unidentified = 12,

        [LocalizedDescription("ActivatedLocallyReturnedInServer", typeof(Properties.Resources))]
        [LocalizedToolTip("ActivatedLocallyReturnedInServerTT", typeof(Properties.Resources))]
        ActivatedLocallyReturnedInServer = 13,

        /// <summary>
        /// A new state should follow the same pattern, with both of its keys present in
        /// Properties.Resources.
        /// </summary>
        [LocalizedDescription("NotBorrowable", typeof(Properties.Resources))]
        [LocalizedToolTip("NotBorrowableTT", typeof(Properties.Resources))]
        NotBorrowable = 14,

        [LocalizedDescription("Borrowable", typeof(Properties.Resources))]
        [LocalizedToolTip("BorrowableTT", typeof(Properties.Resources))]
        Borrowable = 15,

        [LocalizedDescription("Borrowed", typeof(Properties.Resources))]
        [LocalizedToolTip("BorrowedTT", typeof(Properties.Resources))]
        Borrowed = 16,

        /// <summary>
        /// Broken holds the highest value, and the values run from 0 to 17 with no gaps.
        /// </summary>
        [LocalizedDescription("Broken", typeof(Properties.Resources))]
        [LocalizedToolTip("BrokenTT", typeof(Properties.Resources))]
        Broken = 17,
    }
}
