using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace MireVio.Rentadex.UI
{
	[Serializable, Flags]
	public enum LoginPageTypeFlags
	{
		None		= 0,
		LogIn		= (1 << 0),
		LoggingIn	= (1 << 1),
		NoAccess	= (1 << 2),
		Error		= (1 << 3),
		Success		= (1 << 30),
		/// <summary>
		/// All is -1, setting every bit, so it matches any state including Success.
		/// </summary>
		All			= -1,
	}

	[Serializable]
	public enum LoginPageType
	{
		None		 	= 0,
		LogIn		 	= 1,
		LoggingIn		= 2,
		NoAccess	 	= 3,
		Error		 	= 4,
		/// <summary>
		/// No matching flag exists.
		/// </summary>
		NoInternetError = 5,
		Success		 	= 1000,
	}
}
