/*
 * Runs a two-step enrollment. GenerateRequest makes a self-signed certificate for the key, valid
 * for one year from now, parks it in an enrollment store and returns the encoded signing request
 * built from it. InstallResponse later takes the issued certificate bytes, finds the parked
 * certificate with the same subject key identifier and attaches that certificate's private key to
 * the issued one. It then adds the result to the target store and removes the parked entry. The
 * name-based overloads open both stores read-write and dispose them, while the store-based
 * overloads need stores the caller has already opened for writing.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ST.Security.Cryptography;

namespace MELRERO.Core.Security.Cryptography {
    public static class CertificateRequestor {
        public const string EnrollmentRequestsStoreName="Request";

        public static Byte[] GenerateRequest(String subjectName, RSA key, HashAlgorithmName hashAlgorithm, X509ExtensionCollection extensions, X509Store enrollmentStore) {
            Argument.NotNullOrEmpty(subjectName, "subjectName");
            Argument.NotNull(key, "key");
            Argument.NotNull(enrollmentStore, "enrollmentStore");
            // The start is the current UTC time and the expiry is exactly one calendar year later.
            var now = DateTime.UtcNow;
            var expire = now.AddYears(1);
            using (var unsignedCert = Certificate.CreateSelfSigned(subjectName, now, expire, key, hashAlgorithm, extensions)) {
                // The certificate is stored first so InstallResponse can later find it by subject
                // key identifier and read its private key. The using block disposes only this
                // in-memory instance.
                enrollmentStore.Add(unsignedCert);
                // CertificationRequestInfo rebuilds and signs a request from the certificate's
                // subject, key and extensions, and its RawData is what this method returns.
                var certRequestInfo = new CertificationRequestInfo(unsignedCert);
                return certRequestInfo.RawData;
            }//using
        }//GenerateRequest

        public static Byte[] GenerateRequest(String subjectName, RSA key, HashAlgorithmName hashAlgorithm, X509ExtensionCollection extensions, String enrollmentStoreName, StoreLocation enrollmentStoreLocation) {
            Argument.NotNullOrEmpty(enrollmentStoreName, "enrollmentStoreName");
            using (var enrollmentStore = new X509Store(enrollmentStoreName, enrollmentStoreLocation)) {
                enrollmentStore.Open(OpenFlags.ReadWrite);
                return GenerateRequest(subjectName, key, hashAlgorithm, extensions, enrollmentStore);
            }//using
        }//GenerateRequest

        public static bool InstallResponse(X509Store store, Byte[] certBuffer, X509Store enrollmentStore) {
            Argument.NotNull(store, "store");
            Argument.NotNull(certBuffer, "certBuffer");
            Argument.NotNull(enrollmentStore, "enrollmentStore");
            // The search passes validOnly false, so the parked self-signed certificate is found
            // even though it does not chain to a trusted root.
            using (var cert = new X509Certificate2(certBuffer)) {
                var subjectKeyId = cert.FindSubjectKeyIdentifier();
                var matchingEnrolled = enrollmentStore.Certificates.Find(X509FindType.FindBySubjectKeyIdentifier, subjectKeyId, false);
                // With no match, nothing is installed or removed and false is returned. With
                // several matches, only the first one is used and removed.
                if (matchingEnrolled.Count > 0) {
                    RSA privateKey;
                    // If reading the PrivateKey property throws a CryptographicException,
                    // privateKey is set to null and GetRSAPrivateKey is tried below instead.
                    try {
                        privateKey = (RSA)matchingEnrolled[0].PrivateKey;
                    } catch (CryptographicException) {
                        privateKey = null;
                    }
                    // cngKey is fetched only when privateKey is null, and its using block disposes
                    // it after the copy. CopyWithPrivateKey returns a new certificate, so the
                    // decoded cert is not changed.
                    using (RSA cngKey = (privateKey==null)?matchingEnrolled[0].GetRSAPrivateKey():null)
                    using (var certWithKey = cert.CopyWithPrivateKey(cngKey ?? privateKey)) {
                        store.Add(certWithKey);
                    }//using
                    // The parked entry is removed only after the issued certificate has been
                    // added, so an exception from Add leaves it in the enrollment store.
                    enrollmentStore.Remove(matchingEnrolled[0]);
                    return true;
                }//if
            }//using
            return false;
        }//InstallResponse

        /// <summary>
        /// Opens a standard store chosen by enum and the enrollment store chosen by name, both
        /// read-write. Disposing them on return closes them.
        /// </summary>
        public static bool InstallResponse(StoreName storeName, StoreLocation storeLocation, Byte[] certBuffer, String enrollmentStoreName, StoreLocation enrollmentStoreLocation) {
            Argument.NotNull(certBuffer, "certBuffer");
            Argument.NotNullOrEmpty(enrollmentStoreName, "enrollmentStoreName");
            using (var store = new X509Store(storeName, storeLocation))
            using (var enrollmentStore = new X509Store(enrollmentStoreName, enrollmentStoreLocation)) {
                store.Open(OpenFlags.ReadWrite);
                enrollmentStore.Open(OpenFlags.ReadWrite);
                return InstallResponse(store, certBuffer, enrollmentStore);
            }//using
        }//InstallResponse

        /// <summary>
        /// Differs from the enum overload only in naming the target store by string, which also
        /// reaches custom store names.
        /// </summary>
        public static bool InstallResponse(String storeName, StoreLocation storeLocation, Byte[] certBuffer, String enrollmentStoreName, StoreLocation enrollmentStoreLocation) {
            Argument.NotNullOrEmpty(storeName, "storeName");
            Argument.NotNull(certBuffer, "certBuffer");
            Argument.NotNullOrEmpty(enrollmentStoreName, "enrollmentStoreName");
            using (var store = new X509Store(storeName, storeLocation))
            using (var enrollmentStore = new X509Store(enrollmentStoreName, enrollmentStoreLocation)) {
                store.Open(OpenFlags.ReadWrite);
                enrollmentStore.Open(OpenFlags.ReadWrite);
                return InstallResponse(store, certBuffer, enrollmentStore);
            }//using
        }//InstallResponse
    }//CertificateRequestor
}//ns
