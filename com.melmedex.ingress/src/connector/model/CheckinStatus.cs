/*
 * Lists six check-in and lock states for a file, from checkin disabled to locked by the current
 * user.
 */
namespace com.melmedex.ingress.connector.model
{
	/// <summary>
	/// Specifies how versioned files are locked.
	/// If a file is not versioned, only lock status is used.
	/// For example:
	/// <code>
	/// CHECKIN_DISABLED - checkout/checkin operations are not supported by this file
	/// CHECKED_IN - file is not locked in any way and not checked out by anyone.
	/// CHECKED_OUT_BY_ANOTHER_USER - file is checked out by a user that is not the current logged in user
	/// CHECKED_OUT_BY_CURRENT_USER - file is checked out by current logged in user
	/// LOCKED_BY_ANOTHER_USER - file is locked by a user that is not the current logged in user
	/// LOCKED_BY_CURRENT_USER - file is locked by the current logged in user
	/// </code>
	/// </summary>
	public enum CheckinStatus
	{
        /// <summary>
        /// The underlying values run from 0 to 5 in declared order, so inserting or moving a member
        /// changes the number behind every later member.
        /// </summary>
        CHECKIN_DISABLED, CHECKED_IN, CHECKED_OUT_BY_ANOTHER_USER, CHECKED_OUT_BY_CURRENT_USER, LOCKED_BY_ANOTHER_USER, LOCKED_BY_CURRENT_USER
	}

}
