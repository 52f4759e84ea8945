/*
 * Holds the password policy shared by all users and checks candidate passwords against it. The
 * data is loaded in the constructor through the settings container. ValidateNewPassword throws
 * InvalidOperationException at the first rule broken, and saving is limited to administrators.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Users
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class PasswordPolicySettings : SettingsContainer<PasswordPolicySettingsData>
    {
        private readonly ServerConnection _connection;

        public PasswordPolicySettings(ServerConnection connection)
        {
            _connection = connection;
            // Loading here makes Data usable as soon as the object is constructed.
            Load();
        }

        public void ValidateNewPassword(string oldPassword, string newPassword)
        {
            // Reusing the old password is rejected only when the policy sets a password duration.
            if (Data.Duration.HasValue && String.Compare(oldPassword, newPassword) == 0)
            {
                throw new InvalidOperationException(Messages.NecessaryChangePassword);
            }
            // Checks run in a fixed order: unchanged password, capital letter, digit, minimum
            // length, special symbol, changed-symbol count. Only the first failure is reported.
            if (Data.NecessaryUseCapitalLetters && !_capitalLettersRegEx.IsMatch(newPassword))
            {
                throw new InvalidOperationException(Messages.NecessaryUseCapitalLettersInPassword);
            }
            if (Data.NecessaryUseDigits && !_digitsRegEx.IsMatch(newPassword))
            {
                throw new InvalidOperationException(Messages.NecessaryUseDigitsInPassword);
            }
            if (newPassword.Length < Data.MinimumLength)
            {
                throw new InvalidOperationException(String.Format(Messages.NecessaryMinimumLengtInPassword, Data.MinimumLength));
            }
            if (Data.NecessaryUseSpecialSymbols && !_specialSymbolsRegEx.IsMatch(newPassword))
            {
                throw new InvalidOperationException(Messages.NecessaryUseSpecialSymbolsInPassword);
            }
            // Compares the two passwords by position. Each differing character counts, and each
            // character past the old length also counts. Example: "abc1" to "abd12" gives c→d plus
            // the extra "2", so 2. A shorter new password earns nothing for the dropped tail.
            if (Data.MinimalCountOfChangedSymbols > 0)
            {
                int changedCount = 0;
                int min = oldPassword.Length;
                for (int i = 0; i < newPassword.Length; i++)
                {
                    if (i < min)
                    {
                        if (oldPassword[i] != newPassword[i])
                        {
                            changedCount++;
                        }
                    }
                    else
                    {
                        changedCount++;
                    }
                }
                if (changedCount < Data.MinimalCountOfChangedSymbols)
                {
                    throw new InvalidOperationException(String.Format(Messages.MinimalChangedSymbolsInPassword, Data.MinimalCountOfChangedSymbols));
                }
            }
        }

        public override ServerConnection Connection => _connection;
        public override string Interface => "PasswordPolicySettings";
        public override int ParameterGroupId => Connection.References.Users.ParameterGroup.Id;
        public override bool SupportsViews => false;
        public override SettingsSharingType SharingType => SettingsSharingType.AllUsersOnly;

        /// <summary>
        /// Non-administrators are refused before anything is written.
        /// </summary>
        public override void Save()
        {
            if(!Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Messages.PasswordPolicySettingsAvailableOnlyToAdministrators);
            }

            base.Save();
        }

        public override ValueTask SaveAsync(CancellationToken token = default)
        {
            if (!Connection.IsAdministrator)
            {
                throw new InvalidOperationException(Messages.PasswordPolicySettingsAvailableOnlyToAdministrators);
            }

            return base.SaveAsync(token);
        }

        /// <summary>
        /// Matches a Latin A–Z or a Cyrillic А–Я capital.
        /// </summary>
        private static readonly Regex _capitalLettersRegEx = new Regex("[A-ZА-Я]", RegexOptions.Compiled);
        private static readonly Regex _digitsRegEx = new Regex("[0-9]", RegexOptions.Compiled);
        /// <summary>
        /// \W matches any non-word character, so an underscore, a letter or a digit does not
        /// satisfy the special-symbol rule.
        /// </summary>
        private static readonly Regex _specialSymbolsRegEx = new Regex("\\W", RegexOptions.Compiled);
	}
}
