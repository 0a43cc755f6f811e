/*
 * Produces a one-time password for a credential entry. OtpHelper.Generate derives the current code
 * from the entry's OTP key, time step, hash algorithm and code size. That code becomes the
 * resolver's Password, and UserName and Domain are left untouched.
 */
using Core;
using static Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialOTPResolver : CredentialResolver
    {
        public CredentialOTPResolver(CredentialsConnection credentialsConnection)
            : base(credentialsConnection, CredentialResolveMode.Full)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            // Any exception from generation is shown as a generic error, logged, and turned into a
            // false result.
            try
            {
                OtpResult otpResult = OtpHelper.Generate(credentialConnection.OTPKey, credentialConnection.OTPTimeStep, credentialConnection.OTPHashAlgorithm, credentialConnection.OTPCodeSize);

                this.Password = otpResult.Code;

                return true;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(MsgResources.AnUnexpectedErrorHasOccuredPleaseCheckTheExecutionLog);

                LogService.LogSilentErrorWithoutErrorHandling(ex);

                return false;
            }
        }
    }
}
