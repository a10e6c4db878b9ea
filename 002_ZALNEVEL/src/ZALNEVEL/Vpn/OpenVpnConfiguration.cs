/*
 * Builds an OpenVPN client configuration from a user, a chosen server and crypto options, and
 * writes it to a text file as soon as an instance is constructed. The data-based constructors take
 * host, address, protocol, port, cipher and scramble settings from entity objects (a given server,
 * or the best match in a city or country). The remaining constructors take them from explicit
 * arguments. Every constructor fills the fields first and then calls WriteConfigurationToFile,
 * which turns them into config directives. The longer explicit constructors chain to shorter ones,
 * and each link rewrites the file, so the file on disk reflects the last link's values. Log file,
 * bandwidth rate, TAP adapter and executable name are settable but never written to the file.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using ZALNEVEL.Data.Entity;
using ZALNEVEL.Data.Extensions;
using ZALNEVEL.Utils;
using ZALNEVEL.Vpn.Extensions;

namespace ZALNEVEL.Vpn
{
    public class OpenVpnConfiguration : IVpnConfiguration
    {
        #region " enums "

        /// <summary>
        /// Description holds the OpenVPN spelling of each digest; numbering starts at 1, so
        /// default(OpenVpnAuthHash) matches no member.
        /// </summary>
        public enum OpenVpnAuthHash : int
        {
            [Description("none")] None = 1,
            [Description("SHA1")] Sha1 = 2,
            [Description("SHA256")] Sha256 = 3
        }

        /// <summary>
        /// Description holds the OpenVPN cipher name for each member; like the hash enum, values
        /// start at 1 rather than 0.
        /// </summary>
        public enum OpenVpnCipher : int
        {
            [Description("none")] Null = 1,
            [Description("BF-CBC")] Blowfish = 2,
            [Description("AES-128-CBC")] Aes128 = 3,
            [Description("AES-192-CBC")] Aes192 = 4,
            [Description("AES-256-CBC")] Aes256 = 5
        }

        /// <summary>
        /// Only None has value 0 and no Description, so an unset field of this type reads as None
        /// and WriteConfigurationToFile then writes no scramble line.
        /// </summary>
        public enum OpenVpnScrambleMode : int
        {
            None = 0,
            [Description("xormask")] XorMask = 1,
            [Description("xorptrpos")] XorPtrPos = 2,
            [Description("reverse")] Reverse = 3,
            [Description("obfuscate")] Obfuscate = 4
        }

        /// <summary>
        /// Description holds the OpenVPN TLS suite name; these are joined into the tls-cipher
        /// directive.
        /// </summary>
        public enum OpenVpnTlsCipher : int
        {
            [Description("TLS-DHE-RSA-WITH-AES-256-CBC-SHA")] TlsDheRsaWithAes256CbcSha = 1,
            [Description("TLS-DHE-DSS-WITH-AES-256-CBC-SHA")] TlsDheDssWithAes256CbcSha = 2,
            [Description("TLS-RSA-WITH-AES-256-CBC-SHA")] TlsRasWithAes256CbcSha = 3
        }

        #endregion

        #region " variables "
        private string _OpenVpnDirectory;
        private string _ConfigurationDirectory;
        private string _ConfigurationFileName;
        /// <summary>
        /// Kept only for other code through its property; it does not appear in the written
        /// configuration.
        /// </summary>
        private string _OpenVpnLogFileName = "openvpn.log";
        private string _CertificateAuthorityFileName;
        /// <summary>
        /// Default executable name; stored for callers and not used when building the configuration
        /// text.
        /// </summary>
        private string _OpenVpnFileName = "openvpn.exe";

        private NetworkCredential _Credentials;
        private VpnProtocolType _Protocol;
        private IPAddress _ServerAddress;
        private string _ServerHostName;

        private ushort _Port;
        private OpenVpnCipher _CipherAlgorithm;
        private OpenVpnAuthHash _AuthenticationHash;

        /// <summary>
        /// Array order is kept when the suites are joined into the tls-cipher list.
        /// </summary>
        private OpenVpnTlsCipher[] _TlsCipherAlgorithms;

        /// <summary>
        /// Stored for callers through BandwidthUpdateRate; the configuration text does not use it.
        /// </summary>
        private int _BandwidthUpdateRate = 1;
        private int _ManagementInterfacePort;

        /// <summary>
        /// Left at its default None unless a constructor turns scrambling on.
        /// </summary>
        private OpenVpnScrambleMode _ScrambleMode;
        /// <summary>
        /// Starts empty so it is never null when no constructor sets it.
        /// </summary>
        private string _ScrambleWord = string.Empty;

        /// <summary>
        /// Null means the TapInterface getter searches the machine's adapters on every read.
        /// </summary>
        private NetworkInterface _TapInterface;

        #endregion

        #region " constructors "

        /// <summary>
        /// Uses the given server and its configuration directly. IPAddress.Parse throws
        /// FormatException for an unparseable Server.IPAddress, and Port.Value throws
        /// InvalidOperationException when the stored port is null. The authentication hash is fixed
        /// at SHA256 whatever the server record holds.
        /// </summary>
        public OpenVpnConfiguration(User User, Server Server, ServerConfiguration ServerConfiguration, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName, string CertificateAuthorityFileName)
        {
            _Credentials = new NetworkCredential(User.Username, User.Password);
            _OpenVpnDirectory = OpenVpnDirectory;
            _ConfigurationDirectory = ConfigurationDirectory;
            _ConfigurationFileName = ConfigurationFileName;

            _ServerHostName = Server.Name;
            _ServerAddress = IPAddress.Parse(Server.IPAddress);
            _Protocol = ServerConfiguration.Protocol;
            _Port = ServerConfiguration.Port.Value;
            _CipherAlgorithm = ServerConfiguration.Cipher;
            _AuthenticationHash = OpenVpnAuthHash.Sha256;
            _TlsCipherAlgorithms = new[] { OpenVpnTlsCipher.TlsDheRsaWithAes256CbcSha, OpenVpnTlsCipher.TlsDheDssWithAes256CbcSha, OpenVpnTlsCipher.TlsRasWithAes256CbcSha };
            _CertificateAuthorityFileName = CertificateAuthorityFileName;

            if (ServerConfiguration.ScrambleEnabled)
            {
                _ScrambleMode = OpenVpnScrambleMode.Obfuscate;
                _ScrambleWord = ServerConfiguration.ScrambleWord;
            }

            // Must come last because the writer reads every field assigned above.
            WriteConfigurationToFile();
        }

        /// <summary>
        /// Chooses a server configuration within one city instead of taking one as an argument. The
        /// CA file name is fixed at ca.crt, later resolved against the configuration directory.
        /// </summary>
        public OpenVpnConfiguration(User User, City City, VpnProtocolType ProtocolType, OpenVpnCipher CipherAlgorithm, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName)
        {
            // Keeps only OpenVPN configurations across all of the city's servers that match the
            // requested protocol and cipher, ordered by ascending Capacity, and lets ToBestServer
            // make the final choice from that sequence.
            var server = City.Servers.SelectMany(x => x.ServerConfigurations).Where(x => x.ConnectionType == VpnConnectionType.OpenVpn).Where(x => x.Protocol == ProtocolType).Where(x => x.Cipher == CipherAlgorithm).OrderBy(x => x.Capacity).ToBestServer();
            _Credentials = new NetworkCredential(User.Username, User.Password);
            _OpenVpnDirectory = OpenVpnDirectory;
            _ConfigurationDirectory = ConfigurationDirectory;
            _ConfigurationFileName = ConfigurationFileName;

            _ServerHostName = server.Server.Name;
            // The address comes from the parent Server of the chosen configuration, so Parse fails
            // the same way as in the first constructor on a malformed address.
            _ServerAddress = IPAddress.Parse(server.Server.IPAddress);
            _Protocol = server.Protocol;
            _Port = server.Port.Value;
            _CipherAlgorithm = server.Cipher;
            _AuthenticationHash = OpenVpnAuthHash.Sha256;
            _TlsCipherAlgorithms = new[] { OpenVpnTlsCipher.TlsDheRsaWithAes256CbcSha, OpenVpnTlsCipher.TlsDheDssWithAes256CbcSha, OpenVpnTlsCipher.TlsRasWithAes256CbcSha };
            _CertificateAuthorityFileName = "ca.crt";

            if (server.ScrambleEnabled)
            {
                _ScrambleMode = OpenVpnScrambleMode.Obfuscate;
                _ScrambleWord = server.ScrambleWord;
            }

            WriteConfigurationToFile();
        }

        /// <summary>
        /// Same flow as the city constructor, widened to every city of the country.
        /// </summary>
        public OpenVpnConfiguration(User User, Country Country, VpnProtocolType ProtocolType, OpenVpnCipher CipherAlgorithm, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName)
        {
            // Flattens cities, then servers, then configurations before applying the same OpenVPN,
            // protocol and cipher filters and Capacity ordering.
            var server = Country.Cities.SelectMany(x => x.Servers).SelectMany(x => x.ServerConfigurations).Where(x => x.ConnectionType == VpnConnectionType.OpenVpn).Where(x => x.Protocol == ProtocolType).Where(x => x.Cipher == CipherAlgorithm).OrderBy(x => x.Capacity).ToBestServer();
            _Credentials = new NetworkCredential(User.Username, User.Password);
            _OpenVpnDirectory = OpenVpnDirectory;
            _ConfigurationDirectory = ConfigurationDirectory;
            _ConfigurationFileName = ConfigurationFileName;

            _ServerHostName = server.Server.Name;
            _ServerAddress = IPAddress.Parse(server.Server.IPAddress);
            _Protocol = server.Protocol;
            _Port = server.Port.Value;
            _CipherAlgorithm = server.Cipher;
            _AuthenticationHash = OpenVpnAuthHash.Sha256;
            _TlsCipherAlgorithms = new[] { OpenVpnTlsCipher.TlsDheRsaWithAes256CbcSha, OpenVpnTlsCipher.TlsDheDssWithAes256CbcSha, OpenVpnTlsCipher.TlsRasWithAes256CbcSha };
            _CertificateAuthorityFileName = "ca.crt";

            if (server.ScrambleEnabled)
            {
                _ScrambleMode = OpenVpnScrambleMode.Obfuscate;
                _ScrambleWord = server.ScrambleWord;
            }

            WriteConfigurationToFile();
        }

        /// <summary>
        /// Base explicit constructor: AES-256-CBC, SHA256, the three TLS suites and no CA line; no
        /// scramble line is written since the mode stays None.
        /// </summary>
        public OpenVpnConfiguration(NetworkCredential Credentials, IPAddress ServerAddress, string ServerHostName, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName, VpnProtocolType Protocol, ushort Port)
        {
            _ServerHostName = ServerHostName;
            _Credentials = Credentials;
            _ServerAddress = ServerAddress;
            _OpenVpnDirectory = OpenVpnDirectory;
            _ConfigurationDirectory = ConfigurationDirectory;
            _ConfigurationFileName = ConfigurationFileName;
            _Protocol = Protocol;
            _Port = Port;
            _CipherAlgorithm = OpenVpnCipher.Aes256;
            _AuthenticationHash = OpenVpnAuthHash.Sha256;
            _TlsCipherAlgorithms = new[] { OpenVpnTlsCipher.TlsDheRsaWithAes256CbcSha, OpenVpnTlsCipher.TlsDheDssWithAes256CbcSha, OpenVpnTlsCipher.TlsRasWithAes256CbcSha };
            _CertificateAuthorityFileName = string.Empty;

            WriteConfigurationToFile();
        }

        /// <summary>
        /// The base constructor already writes the file once; this one then overrides the crypto
        /// settings and writes again. The CA name is reset to empty, so no ca line appears at this
        /// stage.
        /// </summary>
        public OpenVpnConfiguration(NetworkCredential Credentials, IPAddress ServerAddress, string ServerHostName, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName, VpnProtocolType Protocol, ushort Port, OpenVpnCipher CipherAlgorithm, OpenVpnAuthHash AuthenticationHash, OpenVpnTlsCipher[] TlsCipherAlgorithms) : this(Credentials, ServerAddress, ServerHostName, OpenVpnDirectory, ConfigurationDirectory, ConfigurationFileName, Protocol, Port)
        {
            _CipherAlgorithm = CipherAlgorithm;
            _AuthenticationHash = AuthenticationHash;
            _TlsCipherAlgorithms = TlsCipherAlgorithms;
            _CertificateAuthorityFileName = string.Empty;

            WriteConfigurationToFile();
        }

        /// <summary>
        /// Three writes happen along this chain; only the last one carries the ca directive, and
        /// only if the given name is non-empty.
        /// </summary>
        public OpenVpnConfiguration(NetworkCredential Credentials, IPAddress ServerAddress, string ServerHostName, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName, VpnProtocolType Protocol, ushort Port, OpenVpnCipher CipherAlgorithm, OpenVpnAuthHash AuthenticationHash, OpenVpnTlsCipher[] TlsCipherAlgorithms, string CertificateAuthorityFileName) : this(Credentials, ServerAddress, ServerHostName, OpenVpnDirectory, ConfigurationDirectory, ConfigurationFileName, Protocol, Port, CipherAlgorithm, AuthenticationHash, TlsCipherAlgorithms)
        {
            _CertificateAuthorityFileName = CertificateAuthorityFileName;

            WriteConfigurationToFile();
        }

        /// <summary>
        /// Four writes happen along this chain; the scramble line appears only in the final one,
        /// and only when ScrambleMode is not None.
        /// </summary>
        public OpenVpnConfiguration(NetworkCredential Credentials, IPAddress ServerAddress, string ServerHostName, string OpenVpnDirectory, string ConfigurationDirectory, string ConfigurationFileName, VpnProtocolType Protocol, ushort Port, OpenVpnCipher CipherAlgorithm, OpenVpnAuthHash AuthenticationHash, OpenVpnTlsCipher[] TlsCipherAlgorithms, string CertificateAuthorityFileName, OpenVpnScrambleMode ScrambleMode, string ScrambleWord) : this(Credentials, ServerAddress, ServerHostName, OpenVpnDirectory, ConfigurationDirectory, ConfigurationFileName, Protocol, Port, CipherAlgorithm, AuthenticationHash, TlsCipherAlgorithms, CertificateAuthorityFileName)
        {
            _ScrambleMode = ScrambleMode;
            _ScrambleWord = ScrambleWord;

            WriteConfigurationToFile();
        }

        #endregion

        #region " properties "

        /// <summary>
		/// Returns the type of connection.
		/// </summary>
		/// <value>Type of connection.</value>
        public VpnConnectionType ConnectionType
        {
            // Constant; every instance reports OpenVPN regardless of which constructor built it.
            get { return VpnConnectionType.OpenVpn; }
        }

        /// <summary>
		/// Returns the OpenVpn directory.
		/// </summary>
		/// <value>OpenVpn directory.</value>
        public string OpenVpnDirectory
        {
            get { return _OpenVpnDirectory; }
        }

        /// <summary>
		/// Returns the OpenVpn configuration directory.
		/// </summary>
		/// <value>OpenVpn configuration directory.</value>
        public string ConfigurationDirectory
        {
            get { return _ConfigurationDirectory; }
        }

        /// <summary>
		/// Returns the configuration file name.
		/// </summary>
		/// <value>Configuration file name.</value>
        public string ConfigurationFileName
        {
            get { return _ConfigurationFileName; }
        }

        /// <summary>
		/// Returns the VPN protocol to use.
		/// </summary>
		/// <value>VPN protocol to use.</value>
        public VpnProtocolType Protocol
        {
            get { return _Protocol; }
        }

        /// <summary>
		/// Returns the VPN port to use.
		/// </summary>
		/// <value>VPN port to use.</value>
        public ushort Port
        {
            get { return _Port; }
        }

        /// <summary>
		/// Returns the remote server address.
		/// </summary>
		/// <value>Remote server address.</value>
        public IPAddress ServerAddress
        {
            get { return _ServerAddress; }
        }

        /// <summary>
		/// Returns the username and password.
		/// </summary>
		/// <value>Username and password.</value>
        public NetworkCredential Credentials
        {
            get { return _Credentials; }
        }

        /// <summary>
		/// Returns the cipher algorithm to use.
		/// </summary>
		/// <value>Cipher algorithm to use.</value>
        public OpenVpnCipher CipherAlgorithm
        {
            get { return _CipherAlgorithm; }
        }

        /// <summary>
		/// Returns the authentication hash to use.
		/// </summary>
		/// <value>Authentication hash to use.</value>
        public OpenVpnAuthHash AuthenticationHash
        {
            get { return _AuthenticationHash; }
        }
        
        /// <summary>
		/// Returns the CA certificate.
		/// </summary>
		/// <value>The CA certificate.</value>
        public string CertificateAuthorityFileName
        {
            get { return _CertificateAuthorityFileName; }
        }

        /// <summary>
		/// Returns the scrambling mode for UDP packets.
		/// </summary>
		/// <value>The scrambling mode for UDP packets.</value>
        public OpenVpnScrambleMode ScrambleMode
        {
            get { return _ScrambleMode; }
        }

        /// <summary>
		/// Returns the scrambling key.
		/// </summary>
		/// <value>The scrambling key.</value>
        public string ScrambleWord
        {
            get { return _ScrambleWord; }
        }

        /// <summary>
		/// Returns the host name to use.
		/// </summary>
		/// <value>The host name to use.</value>
        public string ServerHostName
        {
            get { return _ServerHostName; }
        }

        /// <summary>
        /// Returns the log file name.
        /// </summary>
        /// <value>The log file name.</value>
        public string OpenVpnLogFileName
        {
            get { return _OpenVpnLogFileName; }
            // Changing it does not rewrite the configuration file.
            set { _OpenVpnLogFileName = value; }
        }

        /// <summary>
        /// Returns the rate that the bandwidth rate is updated at.
        /// </summary>
        /// <value>The rate that the bandwidth rate is updated at.</value>
        public int BandwidthUpdateRate
        {
            get { return _BandwidthUpdateRate; }
            // Stored only; nothing in this class reads it back.
            set { _BandwidthUpdateRate = value; }
        }

        /// <summary>
        /// Returns the TAP Interface.
        /// </summary>
        /// <value>The TAP Interface.</value>
        public NetworkInterface TapInterface
        {
            get
            {
                if (_TapInterface == null)
                {
                    // Not cached: each read scans all adapters and returns the first whose name
                    // starts with TAP-Win (a case-sensitive, culture-sensitive StartsWith), or
                    // null when none matches.
                    return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Name.StartsWith("TAP-Win"));
                }
                else
                {
                    return _TapInterface;
                }
            }
            // Assigning null restores the scanning behaviour of the getter.
            set { _TapInterface = value; }
        }

        /// <summary>
        /// The OpenVPN filename
        /// </summary>
        /// <value>The OpenVPN filename.</value>
        public string OpenVpnFileName
        {
            get { return _OpenVpnFileName; }
            set { _OpenVpnFileName = value; }
        }

        #endregion

        #region " methods "
        private void WriteConfigurationToFile()
        {
            // The full path is built once; FileMode.Create below truncates any existing file at
            // it.
            string ConfigurationFilePath = Path.Combine(_ConfigurationDirectory, _ConfigurationFileName);
            StringBuilder configString = new StringBuilder();

            configString.AppendLine("client");
            configString.AppendLine("dev tun");
            // Protocol text comes from the VpnProtocolType extension ToParameterValue.
            configString.AppendLine(string.Format("proto {0}", _Protocol.ToParameterValue()));
            configString.AppendLine(string.Format("remote {0} {1}", _ServerAddress.ToString(), Port.ToString()));
            configString.AppendLine("resolv-retry infinite");
            configString.AppendLine("nobind");
            configString.AppendLine("persist-key");
            configString.AppendLine("persist-tun");
            configString.AppendLine("persist-remote-ip");
            configString.AppendLine("remote-cert-tls server");
            configString.AppendLine("remap-usr1 SIGTERM");
            // A null or empty CA name omits the ca directive entirely.
            if (!string.IsNullOrEmpty(_CertificateAuthorityFileName))
            {
                // Backslashes are doubled because OpenVPN treats a backslash as an escape in its
                // config. For example, directory C:\cfg with ca.crt becomes ca "C:\\cfg\\ca.crt".
                // The Replace runs on the whole formatted line.
                configString.AppendLine(string.Format("ca \"{0}\"", Path.Combine(_ConfigurationDirectory, _CertificateAuthorityFileName)).Replace("\\", "\\\\"));
            }
            // No file argument follows, and the credentials held by this object are never written
            // into the file.
            configString.AppendLine("auth-user-pass");
            configString.AppendLine("comp-lzo");
            configString.AppendLine("verb 3");
            configString.AppendLine(string.Format("auth {0}", _AuthenticationHash.ToParameterValue()));
            configString.AppendLine(string.Format("cipher {0}", _CipherAlgorithm.ToParameterValue()));
            // Suites are joined with colons in array order; the default three give the three
            // TLS-...-AES-256-CBC-SHA names separated by colons. An empty array yields a bare
            // tls-cipher line, and a null array makes Select throw ArgumentNullException.
            configString.AppendLine(string.Format("tls-cipher {0}", string.Join(":", _TlsCipherAlgorithms.Select(x => x.ToParameterValue()).ToArray())));
            // Written only for a non-None mode, as the mode's parameter text followed by the
            // scramble word.
            if (_ScrambleMode != OpenVpnScrambleMode.None)
            {
                configString.AppendLine(string.Format("scramble {0} {1}", _ScrambleMode.ToParameterValue(), _ScrambleWord));
            }

            // block-outside-dns is appended only when WindowsVersionUtil.IsWindowsVista() returns
            // false.
            if (!WindowsVersionUtil.IsWindowsVista())
            {
                configString.AppendLine("block-outside-dns");
            }

            // Creates the directory on first use so opening the FileStream does not fail on a
            // missing folder.
            if (!Directory.Exists(_ConfigurationDirectory))
            {
                Directory.CreateDirectory(_ConfigurationDirectory);
            }

            // FileMode.Create overwrites an existing file, which is how each chained constructor
            // replaces the previous write. Disposing the StreamWriter flushes the text, written as
            // UTF-8 by default.
            using (var stream = new FileStream(ConfigurationFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                using (StreamWriter sw = new StreamWriter(stream))
                {
                    sw.Write(configString.ToString());
                }
            }
        }

        #endregion
    }
}
