/*
 * Sends two-factor codes and creates an IRDMSConnectionDataSource. The email senders take a mail
 * host, port, SSL flag, credentials and addresses; SendTwoFactorValidationCode also takes an
 * isPlainText flag. The Twilio sender takes an account SID, auth token and sender, and returns the
 * Twilio Message.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Twilio.Model;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IRDMSService : IService
    {
        bool SendTwoFactorSmsCode(string host, int port, bool emailEnableSSL, string userName, string password,
            string twoFactorValidationCode, string specificEmail, string fromEmail);

        Message SendTwoFactorSmsTwilio(string twilioAccountSid, string twilioAuthToken, string twilioFrom, TwoFactorInfo twoFactorInfo);

        bool SendTwoFactorValidationCode(string host, int port, bool emailEnableSSL, string userName, string password,
            string twoFactorValidationCode, string specificEmail, string fromEmail, bool isPlainText);

        IRDMSConnectionDataSource CreateRDMSConnectionDataSource();
    }
}
