/*
 * Holds the Elasticsearch address, the basic authentication switch and its credentials, and copies
 * them between this object and a settings node. Load reads the node over the current values and
 * Save writes every value back. Both keep the credentials in a child node of their own.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Configuration;

namespace SelroLia.DOCs.Common.FullTextSearch
{
    /// <summary>
    /// Where the Elasticsearch server for full-text search is, and how to sign in to it. Kept in
    /// the "FullTextSearchConnectionSettings" node of the application and file server settings.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FullTextSearchConnectionSettings
    {
        /// <summary>
        /// Initial ServerAddress of a new object, which Load keeps when the node holds no address.
        /// </summary>
        public const string DefaultServerAddress = "http://localhost:9200";

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("serverAddress")]
        public virtual string ServerAddress { get; set; } = DefaultServerAddress;

        /// <summary>
        /// With EmitDefaultValue off, a false value is left out of data contract output; reading it
        /// back gives false anyway.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("basicAuthenticationEnabled")]
        public virtual bool BasicAuthenticationEnabled { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual BasicAuthenticationCredentials BasicAuthenticationCredentials { get; set; } = new BasicAuthenticationCredentials();

        public void Load(IConfiguration key)
        {
            // A null node leaves every value as it was.
            if (key == null)
                return;

            // The current values serve as defaults, so a node without these keys leaves them
            // unchanged.
            ServerAddress = key.GetValue(FullTextSearchSettingsConstants.ServerAddress, ServerAddress);
            BasicAuthenticationEnabled = key.GetValue(FullTextSearchSettingsConstants.BasicAuthenticationEnabled, BasicAuthenticationEnabled);

            // A fresh object replaces the old credentials even when the child node is missing,
            // leaving an empty user name and password rather than the earlier ones.
            var credentials = new BasicAuthenticationCredentials();
            using (IConfiguration credentialsKey = key.GetNode(FullTextSearchSettingsConstants.BasicAuthenticationCredentials))
            {
                if (credentialsKey != null)
                {
                    credentials.UserName = credentialsKey.GetValue(FullTextSearchSettingsConstants.UserName, string.Empty);
                    credentials.Password = credentialsKey.GetValue(FullTextSearchSettingsConstants.Password, string.Empty);
                }
            }
            BasicAuthenticationCredentials = credentials;
        }

        /// <summary>
        /// key is used without a null check, so callers must pass one. A null address or null
        /// credentials are written as empty strings, and the child node is created when absent.
        /// </summary>
        public void Save(IConfiguration key)
        {
            key.SetValue(FullTextSearchSettingsConstants.ServerAddress, ServerAddress ?? string.Empty);
            key.SetValue(FullTextSearchSettingsConstants.BasicAuthenticationEnabled, BasicAuthenticationEnabled);

            using (IConfiguration credentialsKey = key.GetOrCreateNode(FullTextSearchSettingsConstants.BasicAuthenticationCredentials))
            {
                credentialsKey.SetValue(FullTextSearchSettingsConstants.UserName, BasicAuthenticationCredentials?.UserName ?? string.Empty);
                credentialsKey.SetValue(FullTextSearchSettingsConstants.Password, BasicAuthenticationCredentials?.Password ?? string.Empty);
            }
        }
    }
}
