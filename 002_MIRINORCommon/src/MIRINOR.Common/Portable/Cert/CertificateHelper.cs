/*
 * Decides whether a root certificate presented for a chosen operator matches a copy bundled with
 * the app. Init stores the platform ICertificateHelper, which supplies the encoded bundled file.
 * CompareCert maps the operator to a file name, decrypts that file through SecurityHelper once and
 * caches the bytes, then compares them with the presented certificate's raw data. If the raw bytes
 * differ, it matches the issuer string against a per-operator table and, on a match, compares
 * public keys.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.Portable.Cert
{
    public class CertificateHelper
    {
        public static ICertificateHelper fm;
        /// <summary>
        /// Cache of decrypted certificate bytes keyed by bundled file name; it is created lazily
        /// and is touched only while certsLock is held.
        /// </summary>
        private static Dictionary<string, byte[]> decryptedCertsDict;
        private static readonly object certsLock = new object();

        /// <summary>
        /// Expected issuer distinguished name for each operator; the match is an exact string
        /// comparison, so ordering, spacing and quoting must equal what X509Certificate.Issuer
        /// returns.
        /// </summary>
        private static Dictionary<TelcoEnum, string> issuerNamesDict = new Dictionary<TelcoEnum, string> {
            {TelcoEnum.M1,"CN=Entrust Root Certification Authority - G2, OU=\"(c) 2009 Entrust, Inc. - for authorized use only\", OU=See www.entrust.net/legal-terms, O=\"Entrust, Inc.\", C=US" },{TelcoEnum.Singtel,"CN=Entrust Root Certification Authority - G2, OU=\"(c) 2009 Entrust, Inc. - for authorized use only\", OU=See www.entrust.net/legal-terms, O=\"Entrust, Inc.\", C=US" },{TelcoEnum.StarHub,"CN=Entrust Root Certification Authority - G2, OU=\"(c) 2009 Entrust, Inc. - for authorized use only\", OU=See www.entrust.net/legal-terms, O=\"Entrust, Inc.\", C=US" },{TelcoEnum.SIMBA,"CN=ISRG Root X1, O=Internet Security Research Group, C=US" },{TelcoEnum.LORBEFEN,"CN=ISRG Root X1, O=Internet Security Research Group, C=US" }
        };

        public static void Init(ICertificateHelper helper)
        {
            fm = helper;
        }

        public static string GetBundledCertificate(string certificateName)
        {
            // Throws NullReferenceException if Init has not run; inside CompareCert that exception
            // is caught and the result is false.
            return fm.GetBundledCertificate(certificateName);
        }

        public static bool CompareCert(X509Certificate rootCA, TelcoEnum selectedTelco)
        {
            try
            {
                string bundledCertName = "";
                string issuedCertName = "";
                byte[] certBytes = null;

                switch (selectedTelco)
                {
                    case TelcoEnum.M1:
                        bundledCertName = "m1.dat";
                        break;
                    case TelcoEnum.Singtel:
                        bundledCertName = "singtel.dat";
                        break;
                    case TelcoEnum.StarHub:
                        bundledCertName = "starhub.dat";
                        break;
                    case TelcoEnum.SIMBA:
                        bundledCertName = "simba.dat";
                        break;
                    case TelcoEnum.LORBEFEN:
                        bundledCertName = "lorbefen.dat";
                        break;
                }
                bool valid = false;
                // The lock covers cache creation, lookup and insertion, so concurrent callers
                // decrypt each file at most once; the encoded file is fetched even on a cache hit,
                // but only a miss uses it.
                lock (certsLock)
                {
                    if (decryptedCertsDict == null)
                    {
                        decryptedCertsDict = new Dictionary<string, byte[]>();
                    }
                    string encodedCert = CertificateHelper.GetBundledCertificate(bundledCertName);
                    if (decryptedCertsDict.ContainsKey(bundledCertName))
                    {
                        var bytes = decryptedCertsDict[bundledCertName];
                        if (bytes != null)
                        {
                            certBytes = bytes;
                        }
                    }
                    else
                    {
                        certBytes = SecurityHelper.Instance.DeCryptToByteArray(encodedCert);
                        // A null decryption result is cached as well; SequenceEqual then throws on
                        // it, and the catch returns false on this call and on every later call for
                        // that file.
                        decryptedCertsDict.Add(bundledCertName, certBytes);
                    }
                }

                byte[] rootCABytes = rootCA.GetRawCertData();
                // The first test is an exact byte-for-byte match of the raw certificate data.
                valid = certBytes.SequenceEqual(rootCABytes);

                if (!valid)
                {
                    DebugLog.Log("Using certificate details for comparison.", DebugLogLevel.WARN);
                    issuedCertName = rootCA.Issuer;
                    if (issuerNamesDict.ContainsKey(selectedTelco))
                    {
                        // A matching issuer alone does not pass; the bundled certificate's public
                        // key must also equal the presented one, so a reissued root with the same
                        // issuer and key still validates.
                        if (issuedCertName == issuerNamesDict[selectedTelco])
                        {
                            var bundledCert = new X509Certificate(certBytes);
                            valid = bundledCert.GetPublicKey().SequenceEqual(rootCA.GetPublicKey());
                        }
                    }
                }

                return valid;
            }
            catch (Exception ex)
            {
                // Any failure, including an unset helper or unreadable certificate bytes, is
                // logged at DEBUG and reported as no match.
                DebugLog.Log($"The exception is {ex.Message}");
                return false;
            }
        }
    }
}
