/*
 * Sets up TLS 1.2 over TCP connections for both ends of an HL7 link. The constructor first finds
 * the local certificate in the My store by thumbprint. It then builds the list of accepted remote
 * certificates: the local certificate first, followed by every readable certificate file under a
 * folder, so this order of calls matters. AuthenticateAsServer and AuthenticateAsClient wrap a
 * TcpClient stream in an SslStream whose validation callback checks the peer against that list,
 * the chain result or a configured file name. Static helpers let a caller pick a certificate or
 * list store contents before constructing.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Collections.Generic;

namespace HL7MSG
{
    /// <summary>
    /// Pairs a loaded certificate with the bare file name it came from; the local certificate is
    /// held with an empty name.
    /// </summary>
    public class RemoteCertificate
    {
        public X509Certificate Certificate;
        public string FileName;
        public RemoteCertificate(X509Certificate inCertificate, string inFileName)
        {
            Certificate = inCertificate;
            FileName = inFileName;
        }
    }

    public class Certificator
    {

        /// <summary>
        /// When false, the server side does not ask for a client certificate and accepts any that
        /// arrives.
        /// </summary>
        private bool _VerifyClients;
        private string _thumbPrint;
        private X509Certificate _serverCertificate;
        private bool _VerifyRemoteServerCertificate;
        /// <summary>
        /// Accepted remote certificates; entry 0 is the local certificate and is null when the
        /// thumbprint was not found.
        /// </summary>
        private List<RemoteCertificate> _clientCertificates;

        public bool ServerCertificateFound
        {
            get
            {
                return _serverCertificate != null;
            }
        }
        public bool VerifyRemoteServerCertificate
        {
            get
            {
                return _VerifyRemoteServerCertificate;
            }
            set
            {
                _VerifyRemoteServerCertificate = value;
            }
        }
        public string RemoteServerCertificateFileName
        {
            get
            {
                return _RemoteServerCertificateFileName;
            }
            set
            {
                _RemoteServerCertificateFileName = value;
            }
        }        
        /// <summary>
        /// Empty by default; with verification by file switched on, an empty name matches only
        /// entry 0, the local certificate itself.
        /// </summary>
        private string _RemoteServerCertificateFileName = "";
        private string _PathToClientCertificates;

        public Certificator(string HL7CertificateTP,int storeLoc, bool VerifyClients, string PathToClientCertificates)
        {
            _VerifyClients = VerifyClients;
            _thumbPrint = HL7CertificateTP;
            _PathToClientCertificates = PathToClientCertificates;
            // An int that StoreLocation rejects falls back to LocalMachine.
            GetServerCertificate(IsValidStoreLocationInt(storeLoc) ? (StoreLocation)(storeLoc) : StoreLocation.LocalMachine);
            GetClientCertificates();
        }

        public static bool IsValidStoreLocationInt(int StorInt)
        {
            try
            {
                // Constructing the store throws for an undefined StoreLocation value, so success
                // means the int is usable (1 is CurrentUser, 2 is LocalMachine); the store is not
                // opened here.
                X509Store st = new X509Store(StoreName.My, (StoreLocation)StorInt);
                return true;

            }
            catch
            {
                return false;
            }
        
        }

        /// <summary>
        /// Opens store, in store asks user to select a certificate
        ///        
        /// </summary>
        /// <param name="CheckForPrivateKey"></param>
        /// <param name="storeLoc"></param>
        /// <returns>
        /// Thumbprint of selected certificate
        /// "No PK"      - if certificate has no private key
        /// empty string - if not selected
        /// </returns>
        public static string SelectCertificate(bool CheckForPrivateKey, StoreLocation storeLoc)
        {
            X509Store store = new X509Store(StoreName.My, storeLoc);
            store.Open(OpenFlags.ReadOnly);
        
            // Shows the Windows certificate picker over the personal store; with
            // CheckForPrivateKey set, the prompt asks the user to pick a certificate that has a
            // private key.
            X509Certificate2Collection slcted = X509Certificate2UI.SelectFromCollection(
                                               store.Certificates,
                                               "Select certificate",
                                               CheckForPrivateKey ? "Please check that certificate has private key":"",
                                               X509SelectionFlag.SingleSelection
                                               );
            
            if (slcted!=null && slcted.Count>0)
            {
                // Only the first selection counts. A chosen certificate without a private key
                // yields "No PK" when a key is required, and a cancelled dialog yields an empty
                // string.
                if (!CheckForPrivateKey || (CheckForPrivateKey && slcted[0].HasPrivateKey))
                    return slcted[0].Thumbprint;
                else
                    if (CheckForPrivateKey && !slcted[0].HasPrivateKey)
                        return "No PK";
            }
            return "";
        }

        public static List<String> GetCertificates()
        {
            List<string> m_certLst = new List<string>();
            // Collects the issuer name of every certificate in the local machine personal store,
            // one entry per certificate, so a repeated issuer appears more than once.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Enumerator certEnum = store.Certificates.GetEnumerator();
            while (certEnum.MoveNext())
            {
                X509Certificate current = certEnum.Current;
                if (current.Issuer != null)
                {
                    m_certLst.Add(current.Issuer);
                }
            }
            return m_certLst;

        }

        
        private void GetClientCertificates()
        {
            _clientCertificates = new List<RemoteCertificate>();
            // The local certificate is accepted as a remote one too, so a peer using the same
            // certificate passes FindClientCertificate.
            _clientCertificates.Add(new RemoteCertificate(_serverCertificate, ""));
            if (Directory.Exists(_PathToClientCertificates))
            {
                // Every file in the folder and its subfolders is tried, and files that cannot be
                // loaded as certificates throw and are skipped. Only the name without directory is
                // kept, so same-named files in different subfolders share one FileName.
                foreach (string fileName in Directory.GetFiles(_PathToClientCertificates, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        _clientCertificates.Add(new RemoteCertificate(new X509Certificate(fileName), new FileInfo(fileName).Name));
                    }
                    catch
                    {
                    }

                }
            }
        }
            
            
        
        

        private void GetServerCertificate(StoreLocation loc)
        {
            X509Store store = new X509Store(StoreName.My, loc);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Enumerator certEnum = store.Certificates.GetEnumerator();
            while (certEnum.MoveNext())
            {
                X509Certificate current = certEnum.Current;
                // GetCertHashString gives the SHA-1 hash as uppercase hex without spaces, so the
                // configured thumbprint must be in exactly that form. The first match wins, and no
                // match leaves _serverCertificate null.
                if ( (current.GetCertHashString() != null)  && ( current.GetCertHashString()==_thumbPrint) )
                {                    
                    _serverCertificate = current;
                    break;
                }
            }
        }

        public string GetServerCertName()
        {
            if (_serverCertificate != null)
                return _serverCertificate.Subject;
            else
                return "";
        }


        public SslStream AuthenticateAsClient(TcpClient client)
        {
            
            // The server's certificate is checked by ValidateServerCertificate.
            SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate));
#pragma warning disable CS0618 // Type or member is obsolete
            // The local certificate is offered as the client certificate, and its subject is also
            // passed as the target host name. Both need the thumbprint to have been found, which
            // ServerCertificateFound reports.
            X509CertificateCollection cert = new X509CertificateCollection(new X509Certificate[] { _serverCertificate });
#pragma warning restore CS0618 // Type or member is obsolete
#pragma warning disable SYSLIB0039 // Type or member is obsolete
            // Fixes the protocol to TLS 1.2 and skips revocation checking, which is the final
            // false argument.
            sslStream.AuthenticateAsClient(_serverCertificate.Subject, cert, System.Security.Authentication.SslProtocols.Tls12, false);
#pragma warning restore SYSLIB0039 // Type or member is obsolete
            return sslStream;
        }
        private bool ValidateClientCertificate(
          object sender,
          X509Certificate certificate,
          X509Chain chain,
          SslPolicyErrors sslPolicyErrors)
        {
            if (!_VerifyClients)
                return true;
            // With verification on, the client certificate must pass the chain and name checks
            // with no errors, and its hash must match one held in the list.
            return sslPolicyErrors == SslPolicyErrors.None && FindClientCertificate(certificate);

        }
        private bool FindClientCertificate(X509Certificate clientCertificate)
        {
            
            foreach(RemoteCertificate cert in _clientCertificates)
            {                
                // Matching is by hash only; null entries, such as a missing local certificate, are
                // skipped.
                if (cert.Certificate != null && clientCertificate.GetCertHashString() == cert.Certificate.GetCertHashString())
                    return true;
            }
            return false;

        }
        /// <summary>
        /// Returns true as soon as any element of the peer's chain, the leaf included, has the same
        /// hash as a certificate in the Root store at stLoc.
        /// </summary>
        private bool AuthByTrustChain(X509Chain chain, StoreLocation stLoc)
        {
            X509ChainElementCollection collection = chain.ChainElements;
            X509Store store = new X509Store(StoreName.Root, stLoc);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection rootCertificates = store.Certificates;

            X509ChainElementEnumerator chainEnumerator = collection.GetEnumerator();
            while (chainEnumerator.MoveNext())
            {
                X509ChainElement current = chainEnumerator.Current;
                X509Certificate2Enumerator certEnumerator = rootCertificates.GetEnumerator();
                while (certEnumerator.MoveNext())
                {
                    if (certEnumerator.Current.GetCertHashString().Equals(current.Certificate.GetCertHashString()))
                        return true;
                }
            }
            return false;
        }
        private bool FindClientCertificateByFileName(string FileName, X509Certificate certificate)
        {
            foreach (RemoteCertificate cert in _clientCertificates)
            {
                // Both the file name and the hash must match, so a certificate is accepted only if
                // it was loaded from the configured file.
                if (FileName == cert.FileName && certificate != null && cert.Certificate != null
                    && cert.Certificate.GetCertHashString() == certificate.GetCertHashString())
                    return true;
            }
            return false;
        }




          
        public SslStream AuthenticateAsServer(TcpClient client)
        {
            SslStream sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateClientCertificate));
#pragma warning disable SYSLIB0039 // Type or member is obsolete
            // Presents the local certificate and requests a client certificate only when
            // _VerifyClients is set; only TLS 1.2 is allowed, without revocation checking.
            sslStream.AuthenticateAsServer(_serverCertificate, _VerifyClients, System.Security.Authentication.SslProtocols.Tls12, false);
#pragma warning restore SYSLIB0039 // Type or member is obsolete
            return sslStream;            
        }


        private bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {            
            // Returns false when the server sent no certificate, whatever the other settings are.
            if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNotAvailable)
                return false;

            if (!_VerifyRemoteServerCertificate)
            {
                //verification by file switched off: a trusted chain, or one of the certificates held (own or from the folder)
                return (sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == 0 || FindClientCertificate(certificate);
                
            }
            else
            {
                // sslPolicyErrors is not consulted on this path: only a certificate whose hash
                // matches the entry loaded under the configured file name is accepted.
                return FindClientCertificateByFileName(_RemoteServerCertificateFileName, certificate);
            }
        }
    }
}
