/*
 * Fetches an account from a password service through CyberArkAimManager.GetPassword, building the
 * request from the connection's fields. The username comes from the user's account settings, a
 * prompt, or the entry itself. The service password is kept in the shared static
 * CyberArkAimManager.CurrentPasswordCache, so later resolutions reuse it without prompting. The
 * cache is cleared whenever retrieval returns null or throws, so the next call prompts again.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Security;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class CredentialCyberArkAimResolver : CredentialResolver
    {
        public CredentialCyberArkAimResolver(CredentialsConnection credentialsConnection) : base(credentialsConnection, CredentialResolveMode.always_connect)
        {
        }

        public override bool Execute(CredentialsConnection credentialConnection, Connection owner, CredentialRepositoryDestination destination)
        {
            try
            {
                CyberArkAimParameter parameters = new CyberArkAimParameter();
                parameters.AimUrl = credentialConnection.CyberArkAimUrl;
                parameters.WebServiceUrl = credentialConnection.CyberArkAimWebServiceUrl;

                // With account settings on, an empty saved username triggers a prompt whose result
                // becomes the username; cancelling returns false.
                if (credentialConnection.CyberArkAimUseMyAccountSettings)
                {
                    if (string.IsNullOrEmpty(Kernel.DataSourceService.UserSettings.CyberArkAimUsername))
                    {
                        IPromptCyberArkAIMResult reasonOrUsername = Kernel.UIService.PromptCyberArkAIMReasonOrUsername(false);
                        if (reasonOrUsername.Canceled)
                        {
                            return false;
                        }

                        parameters.Username = reasonOrUsername.Result;
                    }
                    else
                    {
                        parameters.Username = Kernel.DataSourceService.UserSettings.CyberArkAimUsername;
                    }
                }
                else
                {
                    parameters.Username = credentialConnection.CyberArkAimUsername;
                }

                // The password prompt appears only when the cache is empty; a password cached by
                // an earlier call is reused as it is.
                if(string.IsNullOrEmpty(StringUtils.SecureStringToString(Managers.CyberArkAimManager.CurrentPasswordCache)))
                {
                    IPromptCyberArkAIMResult passwordPromptResult = Kernel.UIService.PromptCyberArkAIMPassword();
                    if (passwordPromptResult.Canceled)
                    {
                        return false;
                    }

                    // The typed text is copied character by character into a SecureString before
                    // it is cached.
                    SecureString st = new SecureString();
                    foreach (char c in passwordPromptResult.Result)
                    {
                        st.AppendChar(c);
                    }
                    Managers.CyberArkAimManager.CurrentPasswordCache = st;
                }

                string passwordStr = StringUtils.SecureStringToString(Managers.CyberArkAimManager.CurrentPasswordCache);
                // Catches an empty password typed into the prompt: an error is shown and false is
                // returned.
                if (string.IsNullOrEmpty(passwordStr))
                {
                    Kernel.UIService.ShowErrorMessage(MsgResources.CyberArkAimThePasswordIsRequired, false);
                    return false;
                }
                parameters.Password = passwordStr;

                parameters.AppID = credentialConnection.CyberArkAimApplicationId;
                parameters.Safe = credentialConnection.CyberArkAimSafeName;
                parameters.Folder = credentialConnection.CyberArkAimFolder;
                parameters.Object = credentialConnection.CyberArkAimObject;

                var retrievedPassword = CyberArkAimManager.GetPassword(parameters);
                if (retrievedPassword == null)
                {
                    // Clearing the cache after a null result forces a fresh password prompt on the
                    // next attempt.
                    Managers.CyberArkAimManager.CurrentPasswordCache = null;
                    return false;
                }

                this.UserName = retrievedPassword.Username;
                this.Password = retrievedPassword.Password;

                return true;
            }
            catch (Exception ex)
            {
                // Any exception also clears the cache; only the stack trace is logged, and the
                // caller sees a plain false.
                Managers.CyberArkAimManager.CurrentPasswordCache = null;
                Kernel.LogService.LogSilentError(ex.StackTrace);
                return false;
            }
        }
    }
}
