/*
 * Holds the client-side data models and helpers for a desktop updater. A manual update check reads
 * installation details from configuration, posts them as JSON, and parses the returned list of
 * available add-ons. The POST is built by HttpWebRequestUtil, which picks a proxy and optional
 * credentials for each request. On a 407 response it prompts for proxy credentials through
 * ProxyAuthentication and tries again, up to three attempts in all. ManualUpdateInfo keeps the
 * proxy password RSA-encrypted in memory through RSACryptographer. Separately, SymmetricEncryption
 * round-trips registration data through binary serialization, restricted to a fixed set of types,
 * and RC2 encryption.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using AdminPortal.ModelsClient;
using QUADARIO.EikonUpdater;
using QUADARIO.EikonUpdater.Interface;
using QUADARIO.EikonUpdater.Security;
using QUADARIO.EikonUpdater.Services;
using QUADARIO.EikonUpdater.Utilities;

namespace AdminPortal.ModelsClient
{
    /// <summary>
    /// Registration details for one installation. SerializableRegistrationInfo carries the same
    /// fields except EikonUsername and converts back into this type.
    /// </summary>
    public class RegistrationInfo
    {
        public Guid InstallationGuid { get; set; }
        public string MacAddress { get; set; }
        public string MachineName { get; set; }
        public Guid MachineUUID { get; set; }
        public string WindowsLogin { get; set; }
        public string EikonUsername { get; set; }
        public string InstallType { get; set; }
        public string UUID { get; set; }
        public string DeploymentMode { get; set; }
        public string Version { get; set; }
        public ProductType Type { get; set; }
        public string Architecture { get; set; }
        public List<string> AddonList { get; set; }
        public bool UpdateServiceEnable { get; set; }
        public string EikondmVersion { get; set; }
        public string UpdaterVersion { get; set; }
        public bool TRCertificateExists { get; set; }
        public string ProxyName { get; set; }
        public string DefaultEmailAccount { get; set; }
        public string DnsSuffix { get; set; }
        public string DomainName { get; set; }
        public short InstallationMethod { get; set; }
        public bool? UseMSI { get; set; }

        /// <summary>
        /// Product kinds carried in Type. SerializableRegistrationInfo reuses this nested enum, and
        /// AssemblyDeserializeBinder lists it as an allowed type.
        /// </summary>
        public enum ProductType
        {
            Eikon, EikonExcel
        }
    }

    /// <summary>
    /// Binary-serializable form of RegistrationInfo that SymmetricEncryption encrypts and decrypts.
    /// Every type reachable from its fields must appear in AssemblyDeserializeBinder's list, or
    /// decryption fails.
    /// </summary>
    [Serializable]
    public class SerializableRegistrationInfo
    {
        public Guid InstallationGuid { get; set; }
        public string MacAddress { get; set; }
        public string MachineName { get; set; }
        public Guid MachineUUID { get; set; }
        public string WindowsLogin { get; set; }
        public string InstallType { get; set; }
        public string UUID { get; set; }
        public string DeploymentMode { get; set; }
        public string Version { get; set; }
        public RegistrationInfo.ProductType Type { get; set; }
        public string Architecture { get; set; }
        public List<string> AddonList { get; set; }
        public bool UpdateServiceEnable { get; set; }
        public string EikondmVersion { get; set; }
        public string UpdaterVersion { get; set; }
        public bool TRCertificateExists { get; set; }
        public string ProxyName { get; set; }
        public string DefaultEmailAccount { get; set; }
        public string DnsSuffix { get; set; }
        public string DomainName { get; set; }
        public short InstallationMethod { get; set; }
        public bool? UseMSI { get; set; }
        /// <summary>
        /// Copies every field into a new RegistrationInfo, and EikonUsername stays null because
        /// this type has no such field. AddonList is assigned by reference, so both objects share
        /// one list and a change through either is seen by the other.
        /// </summary>
        public RegistrationInfo ConvertToRegistrationInfo()
        {
            return new RegistrationInfo
            {
                InstallationGuid = this.InstallationGuid,
                MacAddress = this.MacAddress,
                MachineName = this.MachineName,
                MachineUUID = this.MachineUUID,
                WindowsLogin = this.WindowsLogin,
                InstallType = this.InstallType,
                UUID = this.UUID,
                DeploymentMode = this.DeploymentMode,
                Version = this.Version,
                Type = this.Type,
                Architecture = this.Architecture,
                AddonList = this.AddonList,
                UpdateServiceEnable = this.UpdateServiceEnable,
                EikondmVersion = this.EikondmVersion,
                UpdaterVersion = this.UpdaterVersion,
                TRCertificateExists = this.TRCertificateExists,
                ProxyName = this.ProxyName,
                DefaultEmailAccount = this.DefaultEmailAccount,
                DnsSuffix = this.DnsSuffix,
                DomainName = this.DomainName,
                InstallationMethod = this.InstallationMethod,
                UseMSI = this.UseMSI,
            };
        }
    }

    /// <summary>
    /// Encrypts a SerializableRegistrationInfo into bytes and back with RC2. Key and IV are rebuilt
    /// from constants before every operation, so any two instances produce and accept the same
    /// ciphertext.
    /// </summary>
    public class SymmetricEncryption
    {
        /// <summary>
        /// Passphrase that GetLegalKey folds into the RC2 key. Changing it makes data encrypted
        /// earlier unreadable.
        /// </summary>
        private const string _key = "SYMMETRIC_KEY_PLACEHOLDER";
        private readonly SymmetricAlgorithm _cryptoService;
        /// <summary>
        /// Shared 32-byte table: its leading bytes seed the key in GetLegalKey and become the IV in
        /// SetCryptoServiceKey. Changing any of those bytes breaks decryption of existing data.
        /// </summary>
        private static readonly byte[] _keyInitialVector = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        public SymmetricEncryption()
        {
            _cryptoService = new RC2CryptoServiceProvider();
        }

        /// <summary>
        /// Serializes, then encrypts. A null argument throws ArgumentException, while failures
        /// inside the crypto stream return null instead of throwing.
        /// </summary>
        public byte[] Encrypt(SerializableRegistrationInfo regInfo)
        {
            if (regInfo == null)
            { throw new ArgumentException(); }

            // Serialization runs outside the try block, so its exceptions reach the caller rather
            // than being turned into a null result.
            byte[] toEncrypt = Serialize(regInfo);

            // Key and IV are reset on every call because the provider instance is reused across
            // Encrypt and Decrypt calls.
            SetCryptoServiceKey();

            MemoryStream ms = null;
            CryptoStream stream = null;

            try
            {
                ms = new MemoryStream();
                ICryptoTransform encryptor = _cryptoService.CreateEncryptor();
                stream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
                stream.Write(toEncrypt, 0, toEncrypt.Length);
                // Writes the final padded block. Without it the last partial block would be
                // missing from the output and decryption would fail on padding.
                stream.FlushFinalBlock();
                ms.Position = 0;
                return ms.ToArray();

            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                CloseStream(ms, stream);
            }
        }

        /// <summary>
        /// Decrypts and deserializes, and is the inverse of Encrypt. A null argument throws
        /// ArgumentException. A wrong key, bad padding, or a type rejected by the binder all end up
        /// in the catch and return null.
        /// </summary>
        public SerializableRegistrationInfo Decrypt(byte[] encryptedRegInfo)
        {
            if (encryptedRegInfo == null)
            { throw new ArgumentException(); }

            // Works on a private copy, so the caller's array is never read by the crypto stream
            // after this point.
            byte[] toDecrypt = new byte[encryptedRegInfo.Length];
            Array.Copy(encryptedRegInfo, toDecrypt, encryptedRegInfo.Length);

            SetCryptoServiceKey();

            MemoryStream ms = null;
            CryptoStream stream = null;
            MemoryStream decryptedStream = null;
            try
            {
                ms = new MemoryStream(toDecrypt);
                ICryptoTransform decryptor = _cryptoService.CreateDecryptor();
                stream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);
                decryptedStream = new MemoryStream();

                // Reads the decrypted data in 1024-byte chunks until Read returns 0. For example,
                // 2500 plaintext bytes arrive as reads of 1024, 1024 and 452.
                byte[] buffer = new byte[1024];
                int len = stream.Read(buffer, 0, buffer.Length);
                while (len > 0)
                {
                    decryptedStream.Write(buffer, 0, len);
                    len = stream.Read(buffer, 0, buffer.Length);
                }
                stream.Flush();
                return Deserialize(decryptedStream.ToArray());
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                CloseStream(ms, stream, decryptedStream);
            }
        }

        /// <summary>
        /// Writes the object with BinaryFormatter. The binder only matters when reading, so here it
        /// has no effect on which types can be written.
        /// </summary>
        private byte[] Serialize(SerializableRegistrationInfo regInfo)
        {
            BinaryFormatter serializer = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            serializer.Binder = new AssemblyDeserializeBinder();
            serializer.Serialize(stream, regInfo);
            stream.Position = 0;
            return stream.ToArray();
        }

        /// <summary>
        /// Reads back one object. Every type name in the stream is resolved through
        /// AssemblyDeserializeBinder, and any type outside its list throws SerializationException.
        /// </summary>
        private SerializableRegistrationInfo Deserialize(byte[] regInfo)
        {
            BinaryFormatter deserializer = new BinaryFormatter();
            MemoryStream stream = new MemoryStream(regInfo);
            deserializer.Binder = new AssemblyDeserializeBinder();
            stream.Position = 0;
            return (SerializableRegistrationInfo)deserializer.Deserialize(stream);
        }

        /// <summary>
        /// Sets a key of the provider's minimum legal size and an IV of exactly the provider's
        /// current IV length, taken from the front of the shared table.
        /// </summary>
        private void SetCryptoServiceKey()
        {
            byte[] key = GetLegalKey(_key);
            int ivSize = _cryptoService.IV.Length;
            byte[] initialVector = new byte[ivSize];
            Array.Copy(_keyInitialVector, initialVector, ivSize);
            _cryptoService.Key = key;
            _cryptoService.IV = initialVector;
        }

        /// <summary>
        /// Builds a key of the minimum legal length. It starts from the table's first bytes, then
        /// XORs in the UTF-16 bytes of the passphrase, wrapping around the key. For example, with a
        /// 5-byte key and a 7-character passphrase (14 bytes), passphrase bytes 0, 5 and 10 all XOR
        /// into key byte 0.
        /// </summary>
        private byte[] GetLegalKey(string key)
        {
            // Minimum key size in Bytes = LegalKeySize/8
            int minimumKeySize = _cryptoService.LegalKeySizes[0].MinSize; //Minimum key size requirement for RC2CryptoservicePRovider
            int bytekeylength = minimumKeySize / 8;
            byte[] byteKey = new byte[bytekeylength];
            Array.Copy(_keyInitialVector, byteKey, bytekeylength);

            // Encoding.Unicode gives two bytes per character, so the passphrase contributes twice
            // its character count to the fold.
            byte[] encodeKey = Encoding.Unicode.GetBytes(key);
            int encodeKeyLength = encodeKey.Length;
            int j = 0;
            for (int i = 0; i < encodeKeyLength; i++)
            {
                // Wraps the write index back to the start once the key length is reached, so a
                // long passphrase keeps folding over the same key bytes.
                if (j == byteKey.Length)
                {
                    j = 0;
                }
                byteKey[j++] ^= encodeKey[i];
            }

            return byteKey;
        }

        /// <summary>
        /// Closes each given stream and skips nulls, so it is safe to call from finally blocks
        /// where setup stopped partway.
        /// </summary>
        private static void CloseStream(params Stream[] streamList)
        {
            foreach (Stream stream in streamList)
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }
    }

    /// <summary>
    /// Restricts deserialization to the listed types, matched by ordinal full type name. The
    /// assembly name is ignored.
    /// </summary>
    sealed class AssemblyDeserializeBinder : SerializationBinder
    {
        private static readonly Type[] _registrationTypes = new Type[]
        {
            typeof(SerializableRegistrationInfo),
            typeof(RegistrationInfo.ProductType),
            typeof(List<string>),
            typeof(string[]),
            typeof(string),
            typeof(Guid),
            typeof(bool?)
        };

        /// <summary>
        /// Returns the first listed type whose FullName equals typeName exactly, including case.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (Type registrationType in _registrationTypes)
            {
                if (String.Equals(registrationType.FullName, typeName, StringComparison.Ordinal))
                {
                    return registrationType;
                }
            }
            // Any name not in the list aborts deserialization. SymmetricEncryption.Decrypt catches
            // this and returns null.
            throw new SerializationException(String.Format("Unexpected type {0} in registration data.", typeName));
        }
    }

    /// <summary>
    /// Request data for an update check: which installation and machine it is, what is installed,
    /// and whether patching is allowed.
    /// </summary>
    public class CheckUpdateInfoEx
    {
        public Guid InstallationGuid { get; set; }
        public Guid MachineUUID { get; set; }
        public InstalledPackagesInfo InstalledPackageInfo { get; set; }
        public bool Patchable { get; set; }
    }

    /// <summary>
    /// Description of one downloadable package, with plain and secure URL variants plus two
    /// integrity values, Checksum and Sha256.
    /// </summary>
    public class PackageInfo
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string InternetUrl { get; set; }
        public string SecureUrl { get; set; }
        public string SecureInternetUrl { get; set; }
        public string PackageType { get; set; }
        public string StringId { get; set; }
        public string Checksum { get; set; }
        public string Sha256 { get; set; }
        public string AdditionalInstallParameters { get; set; }
    }

    /// <summary>
    /// Request data that pairs the installed package details with the patch flag.
    /// </summary>
    public class GetLatestPackagesInfo
    {
        public InstalledPackagesInfo InstalledPackageInfo { get; set; }
        public bool Patchable { get; set; }

    }

    /// <summary>
    /// Data contract for each element in the JSON array returned by the new-add-ons endpoint. The
    /// member names must match the JSON keys for DataContractJsonSerializer to fill them.
    /// </summary>
    [DataContract]
    public class PackageInfoForGetNewAddons
    {
        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string PackageType { get; set; }

        [DataMember]
        public string StringID { get; set; }

        [DataMember]
        public string Checksum { get; set; }

        [DataMember]
        public string AdditionalUrl { get; set; }
    }

    /// <summary>
    /// Data contract for package details, including a diff download location alongside the full
    /// one.
    /// </summary>
    [DataContract]
    public class PackageInfoForAboutBox
    {
        [DataMember]
        public string PackageName { get; set; }

        [DataMember]
        public string PackageType { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string Url { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string StringID { get; set; }

        [DataMember]
        public string DiffUrl { get; set; }

        [DataMember]
        public string DiffFileName { get; set; }
    }

    /// <summary>
    /// Request body that GetManualUpdateList serializes to JSON for the new-add-ons endpoint.
    /// </summary>
    public class GetNewAddonsInfo
    {
        public Guid InstallationGuid { get; set; }
        public Guid MachineUuid { get; set; }
        public InstalledPackagesInfo InstalledPackageInfo { get; set; }
    }

    /// <summary>
    /// Installed product description: version, product type, platform, and the string ids of
    /// installed add-ons.
    /// </summary>
    public class InstalledPackagesInfo
    {
        public string Version { get; set; }
        public string ProductType { get; set; }
        public string PackagePlatform { get; set; }
        public List<string> AddonStringIdList { get; set; }
    }

    /// <summary>
    /// Installed details paired with a UUID string.
    /// </summary>
    public class ManualPackagesInfo
    {
        public string UUID { get; set; }
        public InstalledPackagesInfo InstalledInfo { get; set; }
    }

    /// <summary>
    /// Outcome of one package download, with the destination path, the state and the time taken.
    /// </summary>
    public class DownloadedPackageInfo
    {
        public string FileName { get; set; }
        public string DestinationFile { get; set; }
        public string PackageType { get; set; }
        public DownloadState Result { get; set; }
        public string TimeUsage { get; set; }
        public string AdditionalInstallParameters { get; set; }
    }

    /// <summary>
    /// Query for the latest version of one add-on, given the core package version and platform.
    /// </summary>
    public class GetLatestAddOnInfo
    {
        public string CorePackageVersion { get; set; }
        public string CorePackagePlatform { get; set; }
        public string AddOnStringId { get; set; }
    }
}

namespace QUADARIO.EikonUpdater
{
	#region ManualUpdate

	/// <summary>
	/// Proxy class to check and download new update from server on manual mode
	/// </summary>
	public class ManualUpdate
	{
		/// <summary>
		/// Connection settings for a manual update check: server, session cookie, proxy, and
		/// whether prompting is allowed.
		/// </summary>
		public class ManualUpdateInfo
		{
		    public string CookieName { get; set; }
		    public string CookieValue { get; set; }
			public string UUID { get; set; }
			public string UpdateServerURL { get; set; }
			public string ProxyServer { get; set; }
			public string ProxyUserName { get; set; }
            /// <summary>
            /// Holds only the RSA ciphertext of the proxy password. The property encrypts on set
            /// and decrypts on every get, so an unset or failed value reads back as null.
            /// </summary>
            private byte[] _encryptedPassword;
            public string ProxyPassword
            {
                get { return RSACryptographer.Decrypt(_encryptedPassword); }
                set { _encryptedPassword = RSACryptographer.Encrypt(value); }
            }
		    public bool IsSilentMode { get; set; }
		}

	    private readonly EikonUpdaterLogger _logger = null;
	    /// <summary>
	    /// Path appended directly to UpdateServerURL, so the server URL is expected to have no
	    /// trailing slash.
	    /// </summary>
	    private string UPDATE_LIST = "/api/installation/NewAddons";
		public ManualUpdate(IUpdaterLogger a_logger = null)
		{
            _logger = new EikonUpdaterLogger(a_logger, "[ManualUpdate]");
		}
		
		/// <summary>
		/// Gets the manual update of list.
		/// </summary>
		public List<PackageInfoForGetNewAddons> GetManualUpdateList(ManualUpdateInfo info)
		{
            // Returned as-is when the server URL is empty or when all three attempts fail, so
            // callers get an empty list rather than null. The info argument is dereferenced
            // outside any try block, so a null info throws.
            List<PackageInfoForGetNewAddons> ret = new List<PackageInfoForGetNewAddons>();

		    if (string.IsNullOrEmpty(info.UpdateServerURL))
		    {
                _logger.Error("[GetManualUpdateList] Update server url is empty");
                return ret;
            }
            
            // For example, a server URL of scheme and host alone becomes that host followed by
            // /api/installation/NewAddons.
            string url = info.UpdateServerURL + UPDATE_LIST;
            string proxyServer = info.ProxyServer;
            string proxyUsername = info.ProxyUserName;
            // Decrypted once here. These local copies are what a proxy prompt replaces between
            // attempts.
            string proxyPassword = info.ProxyPassword;
		    string proxyFrom = string.Empty;
            // Three attempts at most. A proxy prompt counts as one of them, and its credentials
            // are used on the following attempt.
            for (int i = 1; i <= 3; i++)
            {

                try
                {
                    _logger.Debug("[GetManualUpdateList] createWebRequest attempt={0}", i);
                    // Rebuilt on every attempt so new proxy credentials take effect.
                    // CreateWebRequest returns null for a non-HTTP URL, and the next line then
                    // throws into the general catch.
                    HttpWebRequest httpRequest = HttpWebRequestUtil.CreateWebRequest(url, info.CookieName, info.CookieValue, proxyServer, proxyUsername, proxyPassword);
                    // Records the proxy address this request will go through, so a later
                    // credential prompt can name it as the target.
                    proxyFrom = httpRequest.Proxy.GetProxy(new Uri(url)).ToString();
                    ConfigReader reader = new ConfigReader();

                    // Installation id and machine UUID are parsed as GUIDs. A malformed value
                    // throws FormatException, which is logged as an unexpected error and the next
                    // attempt repeats it.
                    var infoEx = new GetNewAddonsInfo()
                    {
                        InstallationGuid = new Guid(reader.GetProperty(ConfigReader.PropertyType.INSTALL_ID)),
                        MachineUuid = new Guid(MachineUtil.GetMachineUUID()),
                        InstalledPackageInfo = new InstalledPackagesInfo()
                    };
                    infoEx.InstalledPackageInfo.PackagePlatform = reader.GetProperty(ConfigReader.PropertyType.EIKON_XML_EXCELTARGET);
                    infoEx.InstalledPackageInfo.ProductType = "Eikon";
                    infoEx.InstalledPackageInfo.Version = reader.GetProperty(ConfigReader.PropertyType.MSI_PRODUCT_VERSION);
                    infoEx.InstalledPackageInfo.AddonStringIdList = reader.GetAddonList();
                    _logger.Debug("[GetManualUpdateList] InstallationGuid={0} MachineUuid={1}", infoEx.InstallationGuid.ToString(), infoEx.MachineUuid.ToString());
                    //  Gets the JSON format bytes from the JSONSerializer.
                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(GetNewAddonsInfo));
                    MemoryStream jsonMemoryStream = new MemoryStream();
                    jsonSerializer.WriteObject(jsonMemoryStream, infoEx);
                    byte[] jsonBytes = jsonMemoryStream.ToArray();
                    // The JSON body has to be written before GetResponse sends the request.
                    using (Stream requestStream = httpRequest.GetRequestStream())
                    {
                        requestStream.Write(jsonBytes, 0, jsonBytes.Length);
                    }

                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        _logger.Debug("[GetManualUpdateList] response={0}", response.StatusCode);
                        // Only 200 returns a result. Any other success code leaves the using block
                        // and falls through to the next attempt.
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                // A missing response stream counts as a failed attempt and moves
                                // on to the next one.
                                if (stream == null)
                                {
                                    _logger.Error("[GetManualUpdateList] Unable to read the stream");
                                    continue;
                                }
                                jsonSerializer = new DataContractJsonSerializer(typeof(List<PackageInfoForGetNewAddons>));
                                ret = (List<PackageInfoForGetNewAddons>)jsonSerializer.ReadObject(stream);
                                return ret;
                            }
                        }
                    }
                }
                catch (WebException we)
                {
                    _logger.Error("[GetManualUpdateList] WebException:{0}", we.Message);
                    // Only a 407 from the proxy leads to a credential prompt. Every other web
                    // error is logged and retried unchanged.
                    if (we.Response != null && ((HttpWebResponse) we.Response).StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                    {
                        _logger.Debug("[GetManualUpdateList] Authentication proxy found");
                        // In silent mode no dialog is shown, so a proxy that needs credentials
                        // makes every remaining attempt fail the same way.
                        if (!info.IsSilentMode)
                        {
                            string password, username;
                            // Cancelling the dialog leaves the previous credentials in place for
                            // the next attempt.
                            if (ProxyAuthentication.PromptForPassword(proxyFrom, out username, out password))
                            {
                                proxyUsername = username;
                                proxyPassword = password;
                                _logger.Debug("[GetManualUpdateList] Authentication proxy dialog: username={0}", proxyUsername);
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, including configuration or parse errors, is logged and
                    // the loop continues.
                    _logger.Error("[GetManualUpdateList] Unexpected error:{0}", ex.Message);
                }
            }
			return ret;
		}
	}

	#endregion
}

namespace QUADARIO.EikonUpdater.Services
{
    /// <summary>
    /// Builds HttpWebRequest objects with a proxy chosen from settings. Its static constructor
    /// applies process-wide network settings before any of these methods runs.
    /// </summary>
    public class HttpWebRequestUtil
    {
        /// <summary>
        /// Runs once, before first use. The settings it changes on ServicePointManager affect every
        /// web request in the process, not only those made here.
        /// </summary>
        static HttpWebRequestUtil()
        {
            // Allows TLS 1.0, 1.1 and 1.2 for all later connections in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
            // Records whether the process runs as LocalSystem, so proxy lookups can switch to the
            // logged-on user's identity.
            var curId = WindowsIdentity.GetCurrent();
            if (curId != null)
            {
                isLocalSystem = curId.IsSystem;
            }
        }

        static bool isLocalSystem;
        /// <summary>
        /// When running as LocalSystem, builds the proxy while impersonating the current user, so
        /// the system proxy and default credentials are resolved for that user. The impersonation
        /// ends when the using block disposes.
        /// </summary>
        private static IWebProxy CreateImpersonateProxy(string url, string proxyServer, string proxyUsername, string proxyPassword)
        {
            if (isLocalSystem)
            {
                using (ImpersonationUtils.ImpersonateCurrentUser())
                {
                    return CreateProxy(url, proxyServer, proxyUsername, proxyPassword);
                }
            }
            return CreateProxy(url, proxyServer, proxyUsername, proxyPassword);
        }

        /// <summary>
        /// Chooses a proxy in strict priority order: the proxy agent, then the system proxy when no
        /// server is given, then a PAC file when the setting contains ".pac" in any case, and
        /// otherwise the given address with local addresses bypassed.
        /// </summary>
        private static IWebProxy CreateProxy(string url, string proxyServer, string proxyUsername, string proxyPassword)
        {
            IWebProxy proxy;
            // Check if ProxyAgent is being used
            if (ProxyAgentUtils.IsProxyAgentEnabled)
            {
                // The proxy agent takes precedence over the proxyServer argument whenever it is
                // enabled.
                proxy = new WebProxy(ProxyAgentUtils.ProxyAgentUri);
            }
            // No proxy server specified
            else if (string.IsNullOrEmpty(proxyServer))
            {
                proxy = WebRequest.GetSystemWebProxy();
            }
            // Get the proxy server from the PAC
            else if (proxyServer.ToLower().Contains(".pac"))
            {
                // Resolves the proxy for this specific URL from the PAC file.
                string pacServer = PacProxyUtils.GetProxyFromPac(url, proxyServer);
                // When the PAC gives no proxy, an empty WebProxy is used, which has no address and
                // so connects directly.
                proxy = string.IsNullOrEmpty(pacServer) ? new WebProxy() : new WebProxy(pacServer, true);
            }
            // Create manual proxy
            else
            {
                proxy = new WebProxy(proxyServer, true);
            }

            // Setup proxy server authentication
            if (!String.IsNullOrEmpty(proxyUsername) && !String.IsNullOrEmpty(proxyPassword))
            {
                // Explicit credentials are used only when both user name and password are
                // non-empty. Otherwise the current user's default credentials go to the proxy.
                string domain = "";
                string username = "";
                if (proxyUsername.Contains('\\'))
                {
                    string[] parts = proxyUsername.Split('\\');
                    domain = parts[0];
                    username = parts[1];
                }
                else
                {
                    username = proxyUsername;
                }
                proxy.Credentials = new NetworkCredential(username, proxyPassword, domain);
            }
            else
            {
                proxy.Credentials = CredentialCache.DefaultCredentials;
            }

            return proxy;
        }

        /// <summary>
        /// Creates a JSON POST with a single session cookie. Returns null when the URL does not
        /// produce an HttpWebRequest, such as a non-HTTP scheme.
        /// </summary>
        public static HttpWebRequest CreateWebRequest(string strServiceURL, string cookieName, string cookieValue, string proxyServer, string proxyUsername, string proxyPassword)
        {
            WebRequest request = WebRequest.Create(strServiceURL);


            request.Proxy = CreateProxy(strServiceURL, proxyServer, proxyUsername, proxyPassword);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
                // The cookie is bound to scheme and host only, so it is sent for every path on
                // that host.
                string serverUri = httpRequest.RequestUri.Scheme + "://" + httpRequest.RequestUri.Host;
                httpRequest.CookieContainer = new CookieContainer();
                httpRequest.CookieContainer.Add(new Uri(serverUri), new Cookie(cookieName, cookieValue));
            }

            return httpRequest;
        }

        /// <summary>
        /// Same JSON POST setup as CreateWebRequest, but with no cookie container.
        /// </summary>
        public static System.Net.HttpWebRequest CreateWebRequestPostWithoutCookies(string strServiceURL,  string proxyServer, string proxyUsername, string proxyPassword)
        {
            WebRequest request = WebRequest.Create(strServiceURL);
            request.Proxy = CreateProxy(strServiceURL, proxyServer, proxyUsername, proxyPassword);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                request.Method = "POST";
                request.ContentType = "application/json";
            }
            return httpRequest;
        }

        /// <summary>
        /// Creates a request for downloading, left as the default GET. The timeout, in milliseconds
        /// and 30 seconds by default, applies both to getting the response and to each read or
        /// write on the stream.
        /// </summary>
        public static System.Net.HttpWebRequest CreateWebRequestForDownload(string url, string proxyServer, string proxyUsername, string proxyPassword, int timeout = 30000, bool isDesktopProxyHeaderRequired = false)
        {
            WebRequest request = WebRequest.Create(url);
            request.Timeout = timeout;
            request.Proxy = CreateProxy(url, proxyServer, proxyUsername, proxyPassword);
            // Direct cast, so a non-HTTP URL throws InvalidCastException here instead of returning
            // null.
            HttpWebRequest httpRequest = (HttpWebRequest)request;
            httpRequest.ReadWriteTimeout = timeout;

            // Adds the failover header only when the caller asks for it.
            if (isDesktopProxyHeaderRequired)
            {
                httpRequest.Headers["X-Failover-Policy"] = "DataCenterOnly";
            }
            return httpRequest;
        }

        /// <summary>
        /// Looks up the default proxy for the destination, always shows a credential prompt for it,
        /// and stores the entered credentials on WebRequest.DefaultWebProxy. That object is
        /// process-wide, so every later request using the default proxy sends them.
        /// </summary>
        public static IWebProxy GetAuthenProxy(string destinationUrl, out string proxyUsername, out string proxyPassword)
        {
            string proxyFrom;
            // Under LocalSystem the lookup runs as the current user, so the user's proxy settings
            // decide the result.
            if (isLocalSystem)
            {
                using (ImpersonationUtils.ImpersonateCurrentUser())
                {
                    proxyFrom = WebRequest.DefaultWebProxy.GetProxy(new Uri(destinationUrl)).ToString();
                }
            }
            else
            {
                proxyFrom = WebRequest.DefaultWebProxy.GetProxy(new Uri(destinationUrl)).ToString();
            }

            // An empty proxy address means no prompt, empty credentials and a null return.
            if (string.IsNullOrEmpty(proxyFrom))
            {
                proxyUsername = "";
                proxyPassword = "";
                return null;
            }
            string password, username;
            // The prompt's result is ignored. A cancelled dialog yields empty strings, and those
            // still become the default proxy's credentials.
            ProxyAuthentication.PromptForPassword(proxyFrom, out username, out password);
            proxyUsername = username;
            proxyPassword = password;
            string domain = string.Empty;
            // The out user name keeps any "DOMAIN\" prefix. Only the credential set on the proxy
            // is split into domain and user.
            if (username.Contains('\\'))
            {
                string[] parts = username.Split('\\');
                domain = parts[0];
                username = parts[1];
            }
            WebRequest.DefaultWebProxy.Credentials = new NetworkCredential(username, password, domain);
            return WebRequest.DefaultWebProxy;
        }
    }
}

namespace QUADARIO.EikonUpdater.Security {
	/// <summary>
	/// Protects short strings in memory with an RSA key pair held for the life of the process.
	/// Nothing in this class saves or loads the key, so ciphertext can only be decrypted within the
	/// same process.
	/// </summary>
	internal class RSACryptographer
	{
		/// <summary>
		/// Created on first use of the class. Its key pair is the one both Encrypt and
		/// DecryptToBytes export.
		/// </summary>
		private static readonly System.Security.Cryptography.RSACryptoServiceProvider RSA =
			new System.Security.Cryptography.RSACryptoServiceProvider();

		/// <summary>
		/// Encrypts the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		internal static byte[] Encrypt(string data)
		{
			// Converts to UTF-16 bytes before encrypting. Any failure, including a null string or
			// data too long for one RSA block, gives null.
			try
			{
				System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
				byte[] DataToEncrypt = ByteConverter.GetBytes(data);

				return Encrypt(DataToEncrypt);
			}
			catch (Exception)
			{
				return null;
			}
		}
		/// <summary>
		/// Decrypts the specified daa.
		/// </summary>
		/// <param name="DataToDecrypt">The data to decrypt.</param>
		internal static string Decrypt(byte[] DataToDecrypt)
		{
			// Returns null on any failure, including null input, so an unset password reads back
			// as null. Text that decodes to only whitespace is returned as string.Empty.
			try
			{
				byte[] _bytes = DecryptToBytes(DataToDecrypt);

				System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
			    var ret = ByteConverter.GetString(_bytes);
				return string.IsNullOrWhiteSpace(ret) ? string.Empty : ret;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Encrypts the specified data to encrypt.
		/// </summary>
		/// <param name="DataToEncrypt">The data to encrypt.</param>
		private static byte[] Encrypt(byte[] DataToEncrypt)
		{
			// Exports only the public half of the shared key and encrypts with a short-lived
			// provider that holds it. The false argument selects PKCS#1 v1.5 padding, which
			// DecryptToBytes must use as well.
			try
			{
				System.Security.Cryptography.RSAParameters RSAKeyInfo = RSA.ExportParameters(false);
			    byte[] encryptedData;
                using (var rsa = new RSACryptoServiceProvider())
			        {
			            //Import the RSA Key information. This only needs
			            //toinclude the public key information.
			            rsa.ImportParameters(RSAKeyInfo);

			            encryptedData = rsa.Encrypt(DataToEncrypt, false);
			        }
			    return encryptedData;
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				return null;
			}
		}

		/// <summary>
		/// Decrypts to bytes.
		/// </summary>
		/// <param name="DataToDecrypt">The data to decrypt.</param>
		private static byte[] DecryptToBytes(byte[] DataToDecrypt)
		{
			try
			{
				// Decryption needs the private half, so the export includes private parameters.
				System.Security.Cryptography.RSAParameters RSAKeyInfo = RSA.ExportParameters(true);
                byte[] decryptedData;
                using (var rsa = new RSACryptoServiceProvider())
                {
                    //Import the RSA Key information. This needs
                    //to include the private key information.
                    rsa.ImportParameters(RSAKeyInfo);

                    // Padding mode has to match Encrypt's. Bad ciphertext throws
                    // CryptographicException and yields null here, while a null input throws a
                    // different exception that reaches the caller's catch.
                    decryptedData = rsa.Decrypt(DataToDecrypt, false);
                }
			    return decryptedData;
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				return null;
			}
		}
	}
}

namespace QUADARIO.EikonUpdater.Services
{
    /// <summary>
    /// Shows the standard Windows credential dialog through credui and returns what the user typed.
    /// </summary>
    public static class ProxyAuthentication
    {
        /// <summary>
        /// Option bits passed to CredUIPromptForCredentials. Values are combined with bitwise OR.
        /// </summary>
        [Flags]
        enum CREDUI_FLAGS
        {
            INCORRECT_PASSWORD = 0x1,
            DO_NOT_PERSIST = 0x2,
            REQUEST_ADMINISTRATOR = 0x4,
            EXCLUDE_CERTIFICATES = 0x8,
            REQUIRE_CERTIFICATE = 0x10,
            SHOW_SAVE_CHECK_BOX = 0x40,
            ALWAYS_SHOW_UI = 0x80,
            REQUIRE_SMARTCARD = 0x100,
            PASSWORD_ONLY_OK = 0x200,
            VALIDATE_USERNAME = 0x400,
            COMPLETE_USERNAME = 0x800,
            PERSIST = 0x1000,
            SERVER_CREDENTIAL = 0x4000,
            EXPECT_CONFIRMATION = 0x20000,
            GENERIC_CREDENTIALS = 0x40000,
            USERNAME_TARGET_CREDENTIALS = 0x80000,
            KEEP_USERNAME = 0x100000,
        }

        /// <summary>
        /// Results from the prompt call. Only NO_ERROR counts as a successful entry.
        /// </summary>
        public enum CredUIReturnCodes
        {
            NO_ERROR = 0,
            ERROR_CANCELLED = 1223,
            ERROR_NO_SUCH_LOGON_SESSION = 1312,
            ERROR_NOT_FOUND = 1168,
            ERROR_INVALID_ACCOUNT_NAME = 1315,
            ERROR_INSUFFICIENT_BUFFER = 122,
            ERROR_INVALID_PARAMETER = 87,
            ERROR_INVALID_FLAGS = 1004,
        }

        /// <summary>
        /// Dialog settings passed by reference. cbSize must hold the struct's marshalled size for
        /// the call to accept it.
        /// </summary>
        public struct CREDUI_INFO
        {
            public int cbSize;
            public IntPtr hwndParent;
            public string pszMessageText;
            public string pszCaptionText;
            public IntPtr hbmBanner;
        }

        /// <summary>
        /// Native prompt. The user name and password buffers are filled in place, up to the maximum
        /// lengths given.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("credui")]
        private static extern CredUIReturnCodes CredUIPromptForCredentials(
         ref CREDUI_INFO creditUR,
         string targetName,
         IntPtr reserved1,
         int iError,
         System.Text.StringBuilder userName,
         int maxUserName,
         System.Text.StringBuilder password,
         int maxPassword,
         [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)]
         ref bool pfSave,
         CREDUI_FLAGS flags);


        /// <summary>
        /// Both buffers are 100 characters, matching the limits passed to the native call. The user
        /// name and password are read back even when the call fails, so on cancel they are whatever
        /// the buffers hold.
        /// </summary>
        internal static bool PromptForPassword(string servername, out string user, out string password)
        {
            System.Text.StringBuilder pass = new System.Text.StringBuilder(100);
            System.Text.StringBuilder usr = new System.Text.StringBuilder(100);
            CREDUI_INFO credui = new CREDUI_INFO();
            credui.cbSize = System.Runtime.InteropServices.Marshal.SizeOf(credui);
            bool save = false;
            // Always shows the dialog even if stored credentials exist, and treats them as generic
            // credentials rather than Windows logon credentials.
            CREDUI_FLAGS flags = CREDUI_FLAGS.ALWAYS_SHOW_UI | CREDUI_FLAGS.GENERIC_CREDENTIALS;
            // The dialog needs a target name, so an empty server falls back to a fixed label.
            if (String.IsNullOrEmpty(servername))
                servername = "Proxy server";
            CredUIReturnCodes code = CredUIPromptForCredentials(ref credui, servername,
                            IntPtr.Zero, 0, usr, 100, pass, 100, ref save, flags);
            user = usr.ToString();
            password = pass.ToString();
            // True only for NO_ERROR, so a cancel or any error code reports failure.
            return code == CredUIReturnCodes.NO_ERROR;
        }
    }
}
