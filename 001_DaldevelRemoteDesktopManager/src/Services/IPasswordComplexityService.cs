/*
 * Checks passwords against PasswordComplexity rules or PasswordConfiguration templates, and looks
 * up complexity definitions by string ID. The Is… methods classify an ID as default, custom,
 * inherited, list-based or from the data source. The Resolve… methods work out the usage,
 * validation or complexity for a Connection, and take a CredentialInheritedMode where inheritance
 * applies. ToComplexityValidation and PasswordTemplateToDefaultComplexity convert from one form to
 * another.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPasswordComplexityService : IService
    {
        bool CheckPasswordComplexity(string password, PasswordComplexity passwordComplexity);

        bool CheckPasswordComplexityFromTemplate(string password,PasswordConfiguration passwordTemplate);

        PasswordComplexity GetDefaultPasswordComplexity();

        PasswordComplexity GetPasswordComplexity(string id);

        string GetPasswordComplexityRuleDetails(Connection connection);

        string GetPasswordComplexityRuleDetailsString(PasswordComplexity passwordComplexity);

        string GetPasswordComplexityValueDetails(Connection connection);

        bool IsPasswordComplexityCustom(string passwordComplexityID);

        bool IsPasswordComplexityDefault(string passwordComplexityID);

        bool IsPasswordComplexityFromDataSource(string passwordComplexityID);

        bool IsPasswordComplexityInherited(string passwordComplexityID);

        bool IsPasswordComplexityList(string passwordComplexityID);

        PasswordComplexity PasswordTemplateToDefaultComplexity(PasswordConfiguration template);

		PasswordPwnedUsage ResolveInheritedPwnedUsage(Connection connection);

        PasswordComplexityUsage ResolveInheritedUsage(Connection connection, CredentialInheritedMode inheritedMode);

        /// <summary>
        /// This overload derives the validation from a PasswordComplexityUsage; the next one
        /// derives it from a SecurityConnection for the same connection.
        /// </summary>
        PasswordComplexityValidation ResolveInheritedValidation(Connection connection,
            PasswordComplexityUsage usage);

        PasswordComplexityValidation ResolveInheritedValidation(Connection connection, SecurityConnection security);

        /// <summary>
        /// resolveCustom defaults to false. The given passwordComplexity is passed with the
        /// connection and inherited mode.
        /// </summary>
        PasswordComplexity ResolvePasswordComplexity(Connection connection, PasswordComplexity passwordComplexity,
            CredentialInheritedMode inheritedMode, bool resolveCustom = false);

        PasswordComplexityValidation ToComplexityValidation(PasswordComplexityUsage usage);
    }
}
