// Runs the core library's jobs on the command line's input:
//   sort A B ...            natural-order sort
//   facts                   machine and user facts
//   dns HOST | inrange RANGE IP | increment IP   DNS lookup, IP range test, IP increment
//   keys NAME | selfsigned SUBJECT | request SUBJECT   keys and certificates
//   progress                console progress screen
//   async                   async result, change notice, fast property, bag, zeroing
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using MELRERO.Core;
using MELRERO.Core.Cli;
using MELRERO.Core.Net;
using MELRERO.Core.Security;
using MELRERO.Core.Security.Cryptography;

/// <summary>
/// Runs one job named by the first argument and prints what the library returns; every failure,
/// including a missing argument or an unknown job, surfaces as an exception that Main turns into
/// exit code 1.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        try
        {
            // An empty argument list gives the job "", which reaches the default case; Skip(1)
            // leaves only the job's own arguments in a, so a job reads its first value as a[0].
            Run(args.FirstOrDefault() ?? "", args.Skip(1).ToArray());
            return 0;
        }
        catch (Exception e)
        {
            // Only the exception's type name and message are printed, without a stack trace, so a
            // missing a[0] shows as IndexOutOfRangeException rather than a usage line.
            Console.Error.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
            return 1;
        }
    }

    static void Run(string job, string[] a)
    {
        switch (job)
        {
            case "sort":
                // OrderBy is a stable sort, so arguments the comparer ranks equal keep their
                // command-line order.
                Console.WriteLine(string.Join(" ", a.OrderBy(s => s, LogicalStringComparer.Default)));
                break;
            case "facts":
                // Enum.GetValues walks every member of the format enum, so a member added later is
                // printed without a change here.
                foreach (ComputerNameFormat f in Enum.GetValues(typeof(ComputerNameFormat)))
                    Console.WriteLine("computer name " + f + ": " + EnvironmentExtensions.GetComputerName(f));
                foreach (UserNameFormat f in Enum.GetValues(typeof(UserNameFormat)))
                    Console.WriteLine("user name " + f + ": " + (EnvironmentExtensions.TryGetUserName(f, out var name) ? name : "(none)"));
                Console.WriteLine("user SID: " + EnvironmentExtensions.GetUserSid());
                Console.WriteLine("machine SID: " + EnvironmentExtensions.MachineSid);
                Console.WriteLine("domain or workgroup: " + EnvironmentExtensions.MachineDomainOrWorkgroup + (EnvironmentExtensions.IsDomainJoined ? " (domain)" : " (workgroup)"));
                Console.WriteLine("OS architecture: " + EnvironmentExtensions.OSArchitecture + ", product type: " + EnvironmentExtensions.ProductType);
                break;
            case "dns":
                Console.WriteLine(string.Join(" ", DnsExtensions.GetHostAddresses(a[0]).Select(x => x.ToString())) + (DnsExtensions.IsLocalMachine(a[0]) ? " (local machine)" : ""));
                break;
            case "inrange":
                var range = IPRange.Parse(a[0]);
                // A range or address that fails to parse throws, and Main reports it as the error.
                Console.WriteLine(range + (range.Contains(IPAddress.Parse(a[1])) ? " contains " : " does not contain ") + a[1]);
                break;
            case "increment":
                var next = IPAddress.Parse(a[0]).Increment();
                // The printed number is the sign of the comparison between the incremented and the
                // original address.
                Console.WriteLine(next + " (compare with " + a[0] + ": " + next.CompareTo(IPAddress.Parse(a[0])) + ")");
                break;
            case "keys":
                // The key lives in a named container, so it outlives this using block and the next
                // line can open it by the same name; ExportParameters(false) reads only the public
                // part.
                using (var key = Capi.CreateRsaKey(2048, a[0], false, true, KeyNumber.Exchange)) key.ExportParameters(false);
                using (var key = Capi.OpenRsaKey(a[0], false, KeyNumber.Exchange)) Console.WriteLine("CAPI key '" + a[0] + "' opened, " + key.KeySize + " bits");
                // The first delete's result is dropped; the next line deletes the now-removed
                // container again and prints what a repeat delete returns.
                Capi.DeleteKeyContainer(a[0], "Microsoft Enhanced RSA and AES Cryptographic Provider", 24, false);
                Console.WriteLine("CAPI key deleted; delete again: " + Capi.DeleteKeyContainer(a[0], "Microsoft Enhanced RSA and AES Cryptographic Provider", 24, false, false));
                // The CNG steps mirror the CAPI ones: create by name and dispose, reopen, then
                // delete twice and print both results.
                Cng.CreateRsaKey(2048, a[0], false, true).Dispose();
                using (var key = Cng.OpenRsaKey(a[0], false)) Console.WriteLine("CNG key '" + a[0] + "' opened, " + key.KeySize + " bits");
                Console.WriteLine("CNG key deleted: " + Cng.DeleteKey(a[0], false, false) + "; delete again: " + Cng.DeleteKey(a[0], false, false));
                break;
            case "selfsigned":
                using (var key = Capi.CreateRsaKey(2048))
                using (var cert = SelfSigned(a[0], key))
                {
                    // The extension is looked up by the subject-alternative-name OID, which
                    // SelfSigned adds through Extensions(), so the list holds localhost and the
                    // loopback address.
                    var san = new X509SubjectAlternativeNameExtension(cert.Extensions["2.5.29.17"], false);
                    Console.WriteLine(cert.Subject + " " + cert.Thumbprint + " private key: " + cert.HasPrivateKey + " SAN: " + string.Join(", ", san.DnsNames.Concat(san.IPAddresses.Select(i => i.ToString()))));
                    var data = Encoding.UTF8.GetBytes("signed text");
                    // The signature is made with the private key and checked with the
                    // certificate's public key, so true shows that the certificate carries this
                    // key.
                    Console.WriteLine("public key verifies signature: " + cert.PublicKey.VerifyData(data, key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1), HashAlgorithmName.SHA256));
                    var cms = CmsMessage.SignMessage(data, cert);
                    // The && short-circuits, so the content is compared only when verification has
                    // succeeded.
                    Console.WriteLine("CMS message of " + cms.Length + " bytes verifies: " + (CmsMessage.TryVerifyMessage(cms, cert, out var content) && content.SequenceEqual(data)));
                }
                break;
            case "request":
                using (var key = Capi.CreateRsaKey(2048))
                {
                    var request = CertificateRequestor.GenerateRequest(a[0], key, HashAlgorithmName.SHA256, Extensions(), CertificateRequestor.EnrollmentRequestsStoreName, StoreLocation.CurrentUser);
                    var info = new CertificationRequestInfo(request);
                    // The request bytes are parsed back; the extension count reflects what
                    // Extensions() supplied.
                    Console.WriteLine("request for " + info.Subject.Name + ", " + request.Length + " bytes, signature valid: " + info.IsSignatureValid() + ", extensions: " + info.RequestedExtensions.Count);
                    // The issuing authority's answer carries the requested key; here the key's own certificate stands for it.
                    using (var issued = SelfSigned(a[0], key))
                        Console.WriteLine("response installed: " + CertificateRequestor.InstallResponse(StoreName.My, StoreLocation.CurrentUser, issued.RawData, CertificateRequestor.EnrollmentRequestsStoreName, StoreLocation.CurrentUser));
                }
                break;
            case "progress":
                new ProgressScreen().Run();
                break;
            case "async":
                var result = new AsyncResult<int>(null, "state");
                // The worker thread completes the result with 42 while EndInvoke waits on the
                // calling thread.
                ThreadPool.QueueUserWorkItem(_ => result.SetAsCompleted(42, false));
                Console.WriteLine("async result: " + result.EndInvoke() + ", state: " + result.AsyncState);
                var notify = new NotifyChanged<string>();
                notify.StateChanged += (s, e) => Console.WriteLine("state changed to " + e.State);
                // The handler is attached before State is set, so this assignment prints the
                // change line.
                notify.State = "ready";
                Console.WriteLine("event args: " + GenericEventArgs.Create("a", 1).Item2);
                Console.WriteLine("fast property Length of 'hello': " + new FastProperty(typeof(string), "Length").GetValue("hello"));
                var bag = new PropertyBag { ["answer"] = 42 };
                Console.WriteLine("bag answer: " + bag.SelectValue<int>("answer") + ", missing: " + bag.SelectValue("missing", "default"));
                var secret = new ZeroMemoryByteArray(Encoding.UTF8.GetBytes("secret"));
                // The array is taken before Dispose, so the check below shows whether disposing
                // clears the array the caller still holds.
                var bytes = secret.Value;
                secret.Dispose();
                Console.WriteLine("zeroed: " + bytes.All(b => b == 0));
                break;
            default:
                Console.Error.WriteLine("usage: sort A B.. | facts | dns HOST | inrange RANGE IP | increment IP | keys NAME | selfsigned SUBJECT | request SUBJECT | progress | async");
                // Usage goes to standard error and the throw makes Main return 1.
                throw new ArgumentException("unknown job '" + job + "'");
        }
    }

    static X509ExtensionCollection Extensions()
    {
        // Key usage is marked critical and the alternative names are not; the self-signed
        // certificates and the request both use this set, so they carry the same two extensions.
        return new X509ExtensionCollection
        {
            new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true),
            new X509SubjectAlternativeNameExtension(new[] { "localhost" }, new[] { IPAddress.Loopback }, false)
        };
    }

    static X509Certificate2 SelfSigned(string subject, RSA key)
    {
        // Valid from the current UTC time for one year, signed with SHA-256 by the given key.
        return Certificate.CreateSelfSigned(subject, DateTime.UtcNow, DateTime.UtcNow.AddYears(1), key, HashAlgorithmName.SHA256, Extensions());
    }

    sealed class ProgressScreen : ConsoleUI
    {
        public void Run()
        {
            ConsoleUIBanner = "MELRERO.Core example";
            // Percent takes 0, 25, 50, 75 and 100, so five frames are drawn and only the last
            // shows "done".
            for (int percent = 0; percent <= 100; percent += 25)
            {
                CurrentTask = "Working";
                AddMessage("step at " + percent + "%");
                Render();
                RenderProgress(percent);
                RenderStatus(percent < 100 ? "running" : "done");
                Thread.Sleep(200);
            }
            // The progress frames leave the cursor on their line, so a new line is started before
            // the closing message.
            Console.WriteLine();
            Console.WriteLine("progress finished");
        }
    }
}
