/*
 * Reads the account name and password from a CredentialsConnection, and resolves a stored token
 * string to a local token.
 */
using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
	public interface IPMProService : IService
	{
		String GetAccountName(CredentialsConnection connection);

		String GetPassword(CredentialsConnection connection);

		String ResolveLocalToken(String storedToken);
	}
}
