/*
 * Variable-expansion service contract: it exposes variable and environment-variable definitions
 * plus the host placeholder names, and turns either a string or a whole Connection into expanded
 * form. Replacement is split into global, URI, ad hoc, parent and import forms, and the isUri and
 * isAddhoc flags are passed through the combined overloads.
 */
using System.Collections.Generic;

using Daldevel.RemoteDesktopManager.Business;


namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IVariableService : IService
    {
        EnvironmentVariableDefinition[] EnvironmentVariables { get; }

        string HostParentVariable { get; }

        string HostVariable { get; }

        string HostWithoutDomainVariable { get; }

        VariableDefinition[] Variables { get; }

        Connection ApplyVariables(bool isUri, bool isAddhoc, Connection connection);

        string ExpandEnvironmentVariables(string value);

        string ExpandVariables(string value);

        string GetHostWithoutDomain(string host);

        string FormatAddhoc(string str, bool isUri, Connection connection);

        string FormatGlobal(string value);

        string FormatUri(string str, Connection connection);

        Dictionary<string, string> GetDefaultVariables();

        Dictionary<string, string> GetParentVariables();

        /// <summary>
        /// A caller can test a string with this before calling ReplaceImportVariables with a
        /// computer name.
        /// </summary>
        bool HasImportVariables(string value);

        string ReplaceImportVariables(string value, string computer);

        string ReplaceParentVariables(string value, Connection connection, bool isAddhoc);

        string ReplaceVariables(string value, Connection connection);

        string ReplaceVariables(string value, bool isUri, bool isAddhoc, Connection connection);
    }
}
