/*
 * Describes one variable: its name, group, description, the VariableMode values it applies to and
 * the VariableManager.ProcessVariableAction value held for it. GetVariableName builds the token
 * text by wrapping the upper-cased name in dollar signs, adding a mode prefix from FindPrefix when
 * the mode has one. IsSupportedMode checks a mode against SupportedMode.
 */
using System;
using System.Linq;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.Utils;
using VariableManager = Daldevel.RemoteDesktopManager.Managers.VariableManager;

namespace Daldevel.RemoteDesktopManager
{
    public class VariableDefinition
    {
        public const string VariableCompanyModePrefix = "COMPANY";
        public const string VariableComputerModePrefix = "COMPUTER";
        public const string VariableCustomerModePrefix = "CUSTOMER";
        public const string VariableDatabaseModePrefix = "DB";
        public const string VariableDomainModePrefix = "DOMAIN";
        public const string VariableGroupModePrefix = "GROUP";
        public const string VariableIdentityModePrefix = "IDENTITY";
        public const string VariableParentModePrefix = "PARENT";
        public const string VariableSiteModePrefix = "SITE";
        public const string VariableSoftwareModePrefix = "SOFTWARE";

        /// <summary>
        /// Shorthand that sets Visible true and both SupportAddhoc and SupportGlobal false.
        /// </summary>
        public VariableDefinition(string name, string groupName, string description, VariableMode[] supportedMode, VariableManager.ProcessVariableAction action) : this(name, groupName, description, supportedMode, action, true, false, false)
        {
            
        }

        public VariableDefinition(string name, string groupName, string description, VariableMode[] supportedMode, VariableManager.ProcessVariableAction action, bool visible, bool supportAddhoc, bool supportGlobal)
        {
            SupportedMode = supportedMode;
            // SupportDefault has no constructor parameter, so every instance starts with it set to
            // true.
            SupportDefault = true;
            Action = action;
            Name = name;
            GroupName = groupName;
            Visible = visible;
            Description = description;
            SupportAddhoc = supportAddhoc;
            SupportGlobal = supportGlobal;
        }

        /// <summary>
        /// Returns exactly what GetVariableName gives for the same mode.
        /// </summary>
        public string GetFormatedName(VariableMode mode)
        {
            return  GetVariableName(mode);
        }

        public string GetVariableName(VariableMode mode)
        {

            string pref = FindPrefix(mode);

            if (!String.IsNullOrEmpty(pref))
            {
                // For example, Name "host" with VariableMode.Site gives "$SITE_HOST$". ToUpper
                // uses the current culture, and a null Name throws here.
                return String.Format("${0}_{1}$", pref, Name.ToUpper());
            }

            // Modes without a prefix, such as VariableMode.All reaching the default branch, give
            // just "$HOST$".
            return String.Format("${0}$", Name.ToUpper());
        }

        public bool IsSupportedMode(VariableMode mode)
        {
            // When ArrayUtils.IsNullOrEmpty reports the array null or empty, no mode is supported.
            if (ArrayUtils.IsNullOrEmpty(SupportedMode)) return false;

            foreach (var supportedMode in SupportedMode)
            {
                // An All entry anywhere in the array accepts every mode, so { Site, All } supports
                // Domain too.
                if (supportedMode == mode || supportedMode == VariableMode.All)
                {
                    return true;
                }
            }

            return false;
        }

        static private string FindPrefix(VariableMode mode)
        {

            switch (mode)
            {

                case VariableMode.Parent:
                    return VariableParentModePrefix;
                case VariableMode.Identity:
                    return VariableIdentityModePrefix;
                case VariableMode.Site:
                    return VariableSiteModePrefix;
                case VariableMode.Company:
                    return VariableCompanyModePrefix;
                case VariableMode.Customer:
                    return VariableCustomerModePrefix;
                case VariableMode.Domain:
                    return VariableDomainModePrefix;
                case VariableMode.Group:
                    return VariableGroupModePrefix;
                case VariableMode.Software:
                    return VariableSoftwareModePrefix;
                case VariableMode.Database:
                    return VariableDatabaseModePrefix;
                case VariableMode.Computer:
                // The three computer modes share one prefix, so ComputerPing gives
                // "$COMPUTER_HOST$" for Name "host".
                case VariableMode.ComputerPing:
                case VariableMode.ComputerAccessible:
                    return VariableComputerModePrefix;

                // Unlisted modes get an empty prefix, which GetVariableName treats as no prefix.
                default:
                    return string.Empty;
            }
        }

        public string Description { get; set; }

        public string GroupName { get; set; }

        public string Name { get; set; }

        public bool SupportAddhoc { get; set; }

        public bool SupportDefault { get; set; }

        public bool SupportGlobal { get; set; }

        public bool Visible { get; set; }

        public VariableMode[] SupportedMode { get; set; }
        
        public VariableManager.ProcessVariableAction Action { get; set; }
    }
}
