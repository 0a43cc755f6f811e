/*
 * Holds the fixed English texts shown by the program, grouped by use: controls and menus,
 * messages, names of entry kinds, and one further label. Every member is an expression-bodied
 * property returning a literal, so each read gives the same text and nothing depends on culture or
 * resource files. Texts with {0} or {1} are format strings for string.Format. Some texts begin or
 * end with a space because they are joined to other text.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    /// <summary>
    /// Plain English texts of the program.
    /// </summary>
    public static class UIResources
    {
        /// <summary>
        /// Each property is read-only and has no backing field, so a text can only be changed here
        /// in the source.
        /// </summary>
        public static string butCancel => "Cancel";
        public static string butCloseAndDontAskAgain => "Close and dont ask again";
        public static string butDriverLicense => "Copy driver's license";
        public static string butMembership => "Copy membership number";
        public static string butNewEntry => "New entry";
        public static string butNewSubConnection => "New sub connection";
        public static string butNo => "No";
        public static string butSocialSecurityNumber => "Copy social security number";
        public static string butYes => "Yes";
        public static string gbSessionList => "Vault";
        public static string lblAdvanced => "Advanced";
        public static string lblDefault => "Default";
        public static string lblDisconnected => "Disconnected";
        public static string lblDriverLicense => "Driver's license";
        /// <summary>
        /// The text is used as written and ends without a question mark.
        /// </summary>
        public static string lblDoYouReallyWantToCloseTheApplication => "Do you really want to close the application";
        public static string lblFavorites => "Favorites";
        public static string lblFavoritesOnly => "Favorites only";
        public static string lblFeatureNotSupported => "This feature is not supported.";
        /// <summary>
        /// The parentheses are part of the returned text.
        /// </summary>
        public static string lblFilteredWithParenthesis => "(filtered)";
        public static string lblGeneral => "General";
        public static string lblLocked => "Locked";
        public static string lblMembershipNumber => "Membership number";
        public static string lblNoEnterpriseLicenseFound => "No enterprise license found";
        public static string lblNone => "None";
        public static string lblNotConnected => "Not connected";
        /// <summary>
        /// The singular form is a fixed text, while MsgResources.XConnections takes the number:
        /// string.Format with 3 gives "3 connections".
        /// </summary>
        public static string lblOneConnection => "1 session";
        /// <summary>
        /// Likewise, MsgResources.XSubConnections formats other counts, for example 2 gives "2 sub
        /// connections".
        /// </summary>
        public static string lblOneSubConnection => "One sub connection";
        public static string lblSessionsAreCheckedOut => "Sessions are checked out";
        public static string lblSessionsAreOpened => "Sessions are opened";
        public static string lblSocialSecurityNumber => "Social security number";
        public static string mnuAddConnection => "Add connection";
        public static string mnuAddCredential => "Add credential";
        public static string mnuAddDataEntry => "Add data entry";
        public static string mnuAddEntry => "Add entry";
        public static string mnuAddGroup => "Add group";
        public static string mnuClose => "Close";
        public static string mnuDatabaseSettings => "Database settings";
        public static string mnuEditConnection => "Edit connection";
        public static string mnuOpenConnection => "Open connection";
        /// <summary>
        /// The same vault is titled "Vault" by gbSessionList above.
        /// </summary>
        public static string mnuPrivateVault => "My vault";
    }

    /// <summary>
    /// Plain English texts of the program.
    /// </summary>
    public static class MsgResources
    {
        /// <summary>
        /// Texts without braces take no arguments and are shown as they stand.
        /// </summary>
        public static string TheLicenceServerRefusedThisSerial => "The licence server refused this serial.";
        public static string AccessDenied => "Access denied.";
        public static string AddingEntryIsNotAllowedInThisGroup => "Adding entry is not allowed in this group.";
        /// <summary>
        /// The spaces on both sides let two names be joined directly: "A" + AndWithSpaces + "B"
        /// gives "A and B".
        /// </summary>
        public static string AndWithSpaces => " and ";
        public static string AppendToTheExistingFile => "Append to the existing file.";
        public static string AreYouSureYouWantToExportAllEntries => "Are you sure you want to export all entries.";
        public static string Cancel => "Cancel.";
        public static string CredentialRedirectionNotSupportedOnThisPlatform => "Credential redirection is not supported on this platform.";
        public static string CredentialRedirectionNotSupportedOnThisPlatform_detailedInfo => "Web form filler credentials fill the forms of a web browser, which this platform cannot do.";
        public static string Disconnected => "Disconnected.";
        /// <summary>
        /// {0} takes the group name, so "Servers" gives "Do you really want to delete the group
        /// Servers", with no question mark added.
        /// </summary>
        public static string DoYouReallyWantToDeleteTheGroupX => "Do you really want to delete the group {0}";
        public static string DoYouReallyWantToDeleteTheSessionX => "Do you really want to delete the session {0}";
        public static string DoYouWantToDuplicateTheSubConnections => "Do you want to duplicate the sub connections.";
        /// <summary>
        /// Unlike the delete questions above, this text carries its own question mark after {0}.
        /// </summary>
        public static string DoYouWantToQuit => "Do you want to quit {0}?";
        public static string OverwriteTheExistingFile => "Overwrite the existing file.";
        public static string PleaseChooseEitherToCreateASubConnectionOfXOrANewSession => "Please choose either to create a sub connection of {0} or a new session.";
        /// <summary>
        /// There are two slots in order: {0} takes the entry name and {1} the number of groups, for
        /// example 3 gives "... it is in 3 different groups ...".
        /// </summary>
        public static string TheEntryXHasShortcutsItIsInYDifferentGroupsYouHaveToChooseToDeleteTheSelectedEntryOrAllOfThem => "The entry {0} has shortcuts it is in {1} different groups you have to choose to delete the selected entry or all of them.";
        /// <summary>
        /// ImportExportService throws this as the InvalidDataException message when a file does not
        /// deserialize as an entry list.
        /// </summary>
        public static string TheFileHoldsNoExportedEntries => "The file holds no exported entries.";
        /// <summary>
        /// ImportExportService throws this as the CryptographicException message when the HMAC
        /// check of an encrypted file fails.
        /// </summary>
        public static string TheMasterKeyIsWrong => "The master key is wrong: it does not open this file.";
        /// <summary>
        /// {0} and {1} are filled in order. The \n puts the closing question on a line of its own.
        /// </summary>
        public static string TheHostKeyOfXIsUnknownOrHasChangedY => "The host key of {0} is unknown or has changed: {1}\nDo you trust it and connect?";
        public static string TheLogFileAlreadyExistsWhatDoYouWantToDo => "The log file already exists what do you want to do.";
        public static string TheSessionXIsCurrentlyBeingEditedByY => "The session {0} is currently being edited by {1}";
        /// <summary>
        /// This text ends in a space so a count can follow: "This group contains " +
        /// string.Format(XEntries, 5) reads "This group contains 5 entries.".
        /// </summary>
        public static string ThisGroupContains => "This group contains ";
        public static string ThisSessionContains => "This session contains ";
        public static string UnableToFindTheEntryInAppleKeychain => "Unable to find the entry in the Apple Keychain.";
        public static string UnableToFindTheCredentialsSessionForTheGatewayThisSettingWillBeLost => "Unable to find the credentials session for the gateway this setting will be lost.";
        public static string UnableToConnectToX => "Unable to connect to {0}.";
        public static string UnableToReconnect => "Unable to reconnect.";
        public static string VaultNotAvailableOffline => "Vault not available offline.";
        /// <summary>
        /// string.Format with 12 gives "12 connections".
        /// </summary>
        public static string XConnections => "{0} connections";
        public static string XEntries => "{0} entries.";
        public static string XEntry => "{0} entry.";
        public static string XSubConnections => "{0} sub connections";
        public static string YouWillLoseAllYourOfflineModificationsDoYouWantToContinue => "You will lose all your offline modifications do you want to continue.";
        public static string YoureAboutToClearYourOfflineCacheAreYouSureYouWantToContinue => "Youre about to clear your offline cache are you sure you want to continue.";
    }

    /// <summary>
    /// Plain English names of the kinds of entry.
    /// </summary>
    public static class BusinessResources
    {
        /// <summary>
        /// Each name pairs a kind of entry, before the underscore, with one of its values, and
        /// returns the label shown for it.
        /// </summary>
        public static string CredentialResolverConnectionType_KeePass => "KeePass";
        public static string CredentialResolverConnectionType_PrivateKey => "Private key";
        public static string CredentialResolverConnectionType_WindowsVault => "Windows Credential Manager";
        public static string DataEntryConnectionType_DriverLicense => "Driver's license";
        public static string DataEntryConnectionType_Membership => "Membership";
        public static string DataEntryConnectionType_SocialSecurityNumber => "Social security number";
    }

    /// <summary>
    /// Plain English texts of the program.
    /// </summary>
    public static class Resources
    {
        public static string lblPromptOnConnection => "Prompt on connection";
    }
}
