/*
 * Creates, opens and deletes RSA keys through CNG, using the software key storage provider in the
 * user or machine store. Named keys are created or opened as CngKey handles and handed to RSACng.
 * DeleteKey opens the same name and location before deleting the key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace MELRERO.Core.Security.Cryptography {
    //Additional info: https://msdn.microsoft.com/en-us/library/bb931410.aspx
    [SuppressMessage("Microsoft.Design", "CA1028:EnumStorageShouldBeInt32", Justification = "Must match P/Invoke enum.")]
    public static class Cng {
        public static RSACng CreateRsaKey(Int16 keyLength) {
            Argument.Nonnegative(keyLength, "keyLength");
            // A length of 0 leaves the size to the RSACng default, while any other value is passed
            // on as the requested size in bits.
            if (keyLength == 0)
            {
                return new RSACng();
            }//if
            return new RSACng(keyLength);
        }//CreateRsaKey

        public static RSACng CreateRsaKey(Int16 keyLength, String keyName, Boolean machineKey, Boolean exportable) {
            Argument.Nonnegative(keyLength, "keyLength");
            Argument.NotNullOrEmpty(keyName, "keyName");
            // Exportable grants both export policies, including plaintext export; otherwise no
            // export is allowed. machineKey selects the machine store.
            var creationParameters = new CngKeyCreationParameters() { ExportPolicy = exportable ? CngExportPolicies.AllowPlaintextExport | CngExportPolicies.AllowExport : CngExportPolicies.None, KeyCreationOptions = machineKey ? CngKeyCreationOptions.MachineKey : CngKeyCreationOptions.None, Provider = CngProvider.MicrosoftSoftwareKeyStorageProvider };
            // A length of 0 becomes 2048 bits. The property stores the value's bytes in machine
            // order, so 2048 is 00 08 00 00 on a little-endian machine.
            var desiredKeyLength = (UInt32)(keyLength != 0 ? keyLength : 2048);
            var property = new CngProperty("Length", BitConverter.GetBytes(desiredKeyLength), CngPropertyOptions.None);
            creationParameters.Parameters.Add(property);
            // RSACng keeps its own handle to the key, so disposing this CngKey does not invalidate
            // the returned object.
            using (var key = CngKey.Create(CngAlgorithm.Rsa, keyName, creationParameters)) {
                return new RSACng(key);
            }//using
        }//CreateRsaKey

        public static void DeleteKey(String keyName, Boolean machineKey) {
            DeleteKey(keyName, machineKey, true);
        }//DeleteKey

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="External exceptions caused by method limitations.")]
        public static bool DeleteKey(String keyName, Boolean machineKey, bool throwIfMissing) {
            Argument.NotNullOrEmpty(keyName, "keyName");
            if (!throwIfMissing) {
                if (!CngKey.Exists(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider, machineKey ? CngKeyOpenOptions.MachineKey : CngKeyOpenOptions.None)) {
                    return false;
                }//if
            }//if
            // The provider and store options match those used at creation, so the same named key
            // is found.
            using (var key=CngKey.Open(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider, machineKey ? CngKeyOpenOptions.MachineKey : CngKeyOpenOptions.None)) {
                key.Delete();
            }//using
            return true;
        }//DeleteKey

        public static RSACng OpenRsaKey(String keyName, Boolean machineKey) {
            Argument.NotNullOrEmpty(keyName, "keyName");
            using (var key=CngKey.Open(keyName, CngProvider.MicrosoftSoftwareKeyStorageProvider, machineKey ? CngKeyOpenOptions.MachineKey : CngKeyOpenOptions.None)) {
                // Only an existing named key is opened, and the handle is disposed after RSACng
                // takes its own.
                return new RSACng(key);
            }//using
        }//OpenRsaKey
    }//Cng
}//ns
