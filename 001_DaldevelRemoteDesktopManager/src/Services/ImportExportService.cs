/*
 * Writes selected entries to a file and reads them back. Export removes duplicate IDs, optionally
 * adds the folder entries above them, clones each entry, optionally strips passwords, and
 * serializes the list as XML. With a master key, that XML is replaced by a serialized
 * EncryptedConnectionList. Import recognises the encrypted root by name, checks the HMAC before
 * decrypting, then deserializes the inner list. Both directions derive the AES and HMAC keys the
 * same way from the master key and the salt stored in the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Services.Local
{
    /// <summary>
    /// Files of exported entries. The program's file (.rdm) and the XML file are one format: the
    /// entry list of a data source file. With a master key that list is encrypted with AES under a
    /// key derived by PBKDF2, and an HMAC tells a wrong key from a right one.
    /// </summary>
    public class ImportExportService : IImportExportService
    {
        /// <summary>
        /// These are the PBKDF2 rounds. The count is not stored in the file, so changing it makes
        /// files written with the old count fail the MAC check.
        /// </summary>
        private const int Iterations = 100000;

        public void ExportToRDMFile(string fileName, Connection[] connections, bool includeCredentials, bool withSubConnections, bool withFolders, SecureString masterKey)
        {
            // Keeps the first entry of each ID, so an entry selected twice is written once.
            List<Connection> selection = connections.GroupBy(c => c.ID).Select(g => g.First()).ToList();
            if (withFolders)
            {
                // ToList collects the folders first, because the loop adds to the list that
                // SelectMany would still be reading.
                foreach (Connection folder in selection.SelectMany(this.FindFolders).ToList())
                {
                    // A folder that is already selected, or is reached from two entries, is added
                    // only once.
                    if (selection.All(c => c.ID != folder.ID))
                    {
                        selection.Add(folder);
                    }
                }
            }
            ConnectionList list = new ConnectionList();
            foreach (Connection connection in selection)
            {
                Connection copy = connection.Clone(true, withSubConnections);
                if (!includeCredentials)
                {
                    // RemovePasswords runs on the copy and on each of its direct children.
                    RemovePasswords(copy);
                    copy.Children.ForEach(RemovePasswords);
                }
                list.Connections.Add(copy);
            }
            string xml = SerializationManager.SaveObjectToString(list);
            // Without a key, that is a null or empty result, the plain list is written.
            string key = masterKey.FromSecureString();
            if (!string.IsNullOrEmpty(key))
            {
                // The encrypted wrapper is itself XML, so both kinds of file are read with the
                // same serializer.
                xml = SerializationManager.SaveObjectToString(Encrypt(xml, key));
            }
            // The file is written in place, not through SaveObjectToFile's temporary file.
            File.WriteAllText(fileName, xml, Encoding.UTF8);
        }

        /// <summary>
        /// A file that cannot be read is not encrypted; reading it in ImportFromFile tells why.
        /// </summary>
        public bool IsEncrypted(string fileName)
        {
            try
            {
                // IsEncryptedXml also answers false for text that is not XML.
                return IsEncryptedXml(File.ReadAllText(fileName, Encoding.UTF8));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public Connection[] ImportFromFile(string fileName, SecureString masterKey)
        {
            // Errors reading the file itself are not caught here and reach the caller.
            string xml = File.ReadAllText(fileName, Encoding.UTF8);
            try
            {
                // A plain list skips decryption and needs no key.
                if (IsEncryptedXml(xml))
                {
                    // A wrong key throws CryptographicException from the MAC check. That exception
                    // is not caught below and reaches the caller unchanged.
                    xml = Decrypt(SerializationManager.LoadObjectFromString<EncryptedConnectionList>(xml), masterKey.FromSecureString());
                }
                return SerializationManager.LoadObjectFromString<ConnectionList>(xml).Connections.ToArray();
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports XML it cannot map to the type with
                // InvalidOperationException. That becomes a message saying the file holds no
                // exported entries.
                throw new InvalidDataException(MsgResources.TheFileHoldsNoExportedEntries);
            }
        }

        /// <summary>
        /// Whether the root element is the encrypted list; the XML is read as text, as
        /// SerializationManager writes it.
        /// </summary>
        private static bool IsEncryptedXml(string xml)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    // MoveToContent skips the declaration, comments and whitespace to the first
                    // element, and only that element's name is compared. For example, a
                    // ConnectionList root gives false.
                    return reader.MoveToContent() == XmlNodeType.Element && reader.Name == nameof(EncryptedConnectionList);
                }
            }
            catch (XmlException)
            {
                // Text that is not XML counts as not encrypted. Loading it afterwards ends in the
                // no-entries message.
                return false;
            }
        }

        /// <summary>
        /// The folder entries above the entry, those that exist in its vault.
        /// </summary>
        private IEnumerable<Connection> FindFolders(Connection connection)
        {
            // Empty parts are dropped. The path Servers\Web yields the folders Servers and then
            // Servers\Web, from the top down.
            string[] parts = connection.ParentGroupName.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 1; i <= parts.Length; i++)
            {
                string path = string.Join("\\", parts.Take(i));
                // Private entries look for folders in the personal vault, others in the current
                // source. A null answer means no such folder, and it is skipped.
                Connection folder = connection.IsPrivate ? PrivateConnectionManager.FindConnectionGroup(path, true) : ConnectionManager.FindConnectionGroup(path, true);
                if (folder != null)
                {
                    yield return folder;
                }
            }
        }

        private static void RemovePasswords(Connection connection)
        {
            // Credentials, RDP, VNC, Terminal and DataEntry must all be non-null, as each is read
            // without a check.
            connection.HostPassword = null;
            connection.Credentials.Password = null;
            connection.RDP.GatewayPassword = null;
            connection.VNC.Password = null;
            connection.VNC.MsPassword = null;
            // The private key data is cleared along with the passwords.
            connection.Terminal.PrivateKeyData = null;
            DataEntryConnection entry = connection.DataEntry;
            entry.Password = null;
            entry.WebPassword = null;
            entry.EmailPOP3Password = null;
            entry.EmailIMAPPassword = null;
            entry.EmailSMTPPassword = null;
            entry.WifiWirelessNetworkPassword = null;
            entry.WifiBaseStationPassword = null;
        }

        private static EncryptedConnectionList Encrypt(string xml, string masterKey)
        {
            // A fresh 16-byte random salt per file means the same key and list give different
            // derived keys and ciphertext each time.
            EncryptedConnectionList file = new EncryptedConnectionList { Salt = new byte[16] };
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(file.Salt);
            }
            using (Aes aes = Aes.Create())
            {
                DeriveKeys(masterKey, file.Salt, out byte[] aesKey, out byte[] macKey);
                // Setting the key keeps the IV that Aes.Create produced at random. The IV is
                // stored in the file for decryption.
                aes.Key = aesKey;
                file.IV = aes.IV;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(xml);
                    // The default Aes mode is CBC with PKCS7 padding, and Decrypt relies on the
                    // same defaults.
                    file.Data = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                // The MAC is computed over the finished ciphertext, so it can be checked before
                // anything is decrypted.
                file.Mac = ComputeMac(macKey, file);
            }
            return file;
        }

        private static string Decrypt(EncryptedConnectionList file, string masterKey)
        {
            // A null key is treated as empty, so a missing key ends in the wrong-key message
            // rather than an ArgumentNullException from the derivation.
            DeriveKeys(masterKey ?? string.Empty, file.Salt, out byte[] aesKey, out byte[] macKey);
            byte[] mac = ComputeMac(macKey, file);
            // The check runs before decryption, so a wrong key is reported as such, not as a
            // padding error or garbled text. The byte-wise XORs ORed together are zero only when
            // every byte matches, and all bytes are visited.
            if (file.Mac == null || mac.Length != file.Mac.Length || mac.Zip(file.Mac, (a, b) => a ^ b).Aggregate(0, (all, d) => all | d) != 0)
            {
                throw new CryptographicException(MsgResources.TheMasterKeyIsWrong);
            }
            // The key and the stored IV are passed to CreateDecryptor, so the new Aes object only
            // supplies the algorithm.
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(aesKey, file.IV))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(file.Data, 0, file.Data.Length));
            }
        }

        private static void DeriveKeys(string masterKey, byte[] salt, out byte[] aesKey, out byte[] macKey)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(masterKey, salt, Iterations, HashAlgorithmName.SHA256))
            {
                // Successive GetBytes calls continue the same output stream, so the first 32 bytes
                // key AES-256 and the next 32 the HMAC, and the two never match.
                aesKey = pbkdf2.GetBytes(32);
                macKey = pbkdf2.GetBytes(32);
            }
        }

        private static byte[] ComputeMac(byte[] macKey, EncryptedConnectionList file)
        {
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                // Salt, IV and data must be joined in the same order in both directions. Any
                // changed byte, even one flipped bit of Data, changes the hash.
                return hmac.ComputeHash(file.Salt.Concat(file.IV).Concat(file.Data).ToArray());
            }
        }
    }

    /// <summary>
    /// Root element of an exported file with a master key: the encrypted entry list.
    /// </summary>
    [Serializable]
    [XmlRoot(nameof(EncryptedConnectionList))]
    public class EncryptedConnectionList
    {
        /// <summary>
        /// XmlSerializer writes byte arrays as base64 text.
        /// </summary>
        public byte[] Salt { get; set; }

        public byte[] IV { get; set; }

        /// <summary>
        /// This is the HMAC-SHA256 of Salt, IV and Data, in that order.
        /// </summary>
        public byte[] Mac { get; set; }

        public byte[] Data { get; set; }
    }
}
