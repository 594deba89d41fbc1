using System;
using System.Security.Principal;

namespace MetricsLogging
{
    /// <summary>
    /// The User class
    /// </summary>
    static class User
    {
		/// <summary>
		/// Determines whether this instance has opt in.
		/// </summary>
		/// <returns>
		/// <c>true</c> if this instance has opt in; otherwise, <c>false</c>.
		/// </returns>
		public static bool HasOptedIn()
		{
			// A missing key or value counts as not opted in.
			bool bRet = Registry.GetBoolValue ("CollectData");
			return bRet;
		}

		/// <summary>
		/// Gets the sid.
		/// </summary>
		/// <returns></returns>
		public static string getSid()
		{
			// Throws if the account name cannot be translated to a SID, for example when the
			// domain cannot be reached.
			NTAccount ntaccount = new NTAccount(Environment.UserDomainName, Environment.UserName);
			SecurityIdentifier sid = (SecurityIdentifier)ntaccount.Translate(typeof(SecurityIdentifier));
			string sUserSid = sid.Value;
			return sUserSid;
		}
    }
}
