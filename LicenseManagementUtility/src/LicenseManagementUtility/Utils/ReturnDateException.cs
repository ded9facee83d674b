/*
 * Defines an exception type that adds no data of its own beyond what Exception already carries.
 */
using System;
using System.Runtime.Serialization;

namespace LicenseManagementUtility.Utils
{
	public class ReturnDateException: Exception
	{
		public ReturnDateException()
			: base()
		{
		}

		public ReturnDateException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the causing exception available as InnerException.
		/// </summary>
		public ReturnDateException(string message, Exception inner)
			: base(message, inner)
		{
		}

		protected ReturnDateException(SerializationInfo info, StreamingContext context)
			: base()
		{
		}
	}
}
