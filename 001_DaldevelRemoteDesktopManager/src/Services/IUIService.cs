using System;
using System.Windows.Forms;
using Core.Graphics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// Contract for the dialogs and the main window of the user interface.
    /// </summary>
    public interface IUIService : IService
    {
        IMainForm FrmMain { get; }

        bool MainFormReady { get; set; }

        ViewMode ViewMode { get; }

        void Invoke(Action action);

        void Sleep(int milliseconds);

        void ShowAccessDenied(CanSaveResult result);

        void ShowErrorMessage(string message);

        void ShowErrorMessage(string message, string details);

        /// <summary>
        /// Silent: shown without stopping the caller, and logged.
        /// </summary>
        void ShowErrorMessage(string message, bool silent);

        void ShowErrorMessage(string message, string details, bool silent);

        void ShowMessage(string message);

        void ShowSilentErrorMessage(string message);

        void ShowValidationMessage(string message);

        void ShowWarningMessage(string message);

        void ShowWarningMessage(string message, bool silent);

        DialogResult ShowYesNoCancelMessage(IImage image, string message, string yesText, string noText, string cancelText, string details = null);

        string ShowLoginPassword();

        /// <summary>
        /// Asks for the user name, domain and password, the fields filled with those given.
        /// </summary>
        IUserLoginResult ShowUserLogin(string userName, string domain, string password);

        string ShowVaultLogin(string name, IImage image);

        void ShowPackDataSource();

        void ShowSelectExportMode(bool isXml, string fileName, Action<ExportModeResult> callback);

        /// <summary>
        /// Asks for a serial with the register dialog; answers the serial, or null on cancel.
        /// </summary>
        string ShowRegister(bool enterprise);

        void ShowUpdateResult(string message);
    }

    /// <summary>
    /// What the export-mode dialog answers.
    /// </summary>
    public class ExportModeResult
    {
        public bool Canceled { get; set; }

        public string FileName { get; set; }

        public bool IncludeCredentials { get; set; }

        public string MasterKey { get; set; }
    }
}
