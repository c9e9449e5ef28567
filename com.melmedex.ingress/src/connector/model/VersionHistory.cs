/*
 * A plain record of one file version: the check-in comment, check-in date, user and version
 * string. Each is a virtual property over a private field and does no checking.
 */
using System;
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model
{
	/// <summary>
	/// The VersionHistory class file contains information about the history
	/// a specific file in Ingress. Typically this is used only against files
	/// that are versioned.
	/// </summary>
	public class VersionHistory
	{
		/// <summary>
		/// The user comment for the check in.
		/// </summary>
		private string comment;

		/// <summary>
		/// The date of the transaction.
		/// </summary>
		private DateTime checkinDate;

		/// <summary>
		/// The user id self address.
		/// </summary>
		private string user;

		/// <summary>
		/// The version of the file.
		/// </summary>
		private string version;

		/// <returns> the comment for the checkin that induced this </returns>
		public virtual string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				// Stores the value as given, and null is accepted.
				this.comment = value;
			}
		}


		/// <summary>
		/// CheckinDate.
		/// </summary>
		/// <value> the date of the checkin </value>
		public virtual DateTime CheckinDate
		{
			get
			{
				// DateTime is a value type, so this returns DateTime.MinValue until a date is set.
				return checkinDate;
			}
			set
			{
				this.checkinDate = value;
			}
		}


		/// <summary>
		/// User address.
		/// </summary>
		/// <value> the self address of the user checking this version in </value>
		public virtual string User
		{
			get
			{
				// Returns null until a user is set, like the other string properties.
				return user;
			}
			set
			{
				this.user = value;
			}
		}


		/// <summary>
		/// Version.
		/// </summary>
		/// <value> the version of the file this version history object pertains to </value>
		public virtual string Version
		{
			get
			{
				return version;
			}
			set
			{
				this.version = value;
			}
		}

	}

}
