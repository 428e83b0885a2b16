/*
 * Checks the certificate installer end to end: each test gets a fresh temp folder holding the
 * program and the certificate file, runs the program under mono as a child process, and checks its
 * exit code and standard output. An exit code of 255 is how a return of -1 shows up, since the
 * process exit status keeps only the low 8 bits.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Tests
{
    public class InstallX509CertificateTests : TempFolder
    {
        public InstallX509CertificateTests()
        {
            // The program and the stand-in certificate, readable by the unprivileged user too.
            File.Copy(Built("InstallX509Certificate.exe"), Path.Combine(Folder, "InstallX509Certificate.exe"));
            File.Copy(Built("AgilentCredentials.cer"), Path.Combine(Folder, "AgilentCredentials.cer"));
            Directory.CreateDirectory(Path.Combine(Folder, "home"));
            string ignored;
            // a+rwX gives every user read and write, plus search on directories, so the
            // unprivileged run can reach the folder and read both files.
            Run("chmod", "-R a+rwX \"" + Folder + "\"", Folder, new Dictionary<string, string>(), out ignored);
        }

        [Fact]
        public void AddsTheCertificateToTheMachineTrustedPublisherStore()
        {
            string output;
            Assert.Equal(0, Run("mono", "InstallX509Certificate.exe", Folder, new Dictionary<string, string>(), out output));

            string thumbprint = new X509Certificate2(Path.Combine(Folder, "AgilentCredentials.cer")).Thumbprint;
            var store = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                var found = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                // Every match is removed before the count is asserted, so the machine store is
                // cleaned up even when the assertion fails.
                foreach (var cert in found)
                    store.Remove(cert);
                Assert.Single(found);
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void ReturnsMinusOneWhenTheStoreRefuses()
        {
            string output;
            // Runs as uid and gid 65534 with no supplementary groups, so adding to the machine
            // store should be refused; HOME points at the world-writable folder made in the
            // constructor.
            int rc = Run("setpriv", "--reuid=65534 --regid=65534 --clear-groups mono InstallX509Certificate.exe", Folder,
                new Dictionary<string, string> { { "HOME", Path.Combine(Folder, "home") } }, out output);

            Assert.Equal(255, rc);
            Assert.StartsWith("Could not add certificate:", output);
        }

        [Fact]
        public void ReturnsMinusOneWithoutTheCertificateFile()
        {
            File.Delete(Path.Combine(Folder, "AgilentCredentials.cer"));

            string output;
            Assert.Equal(255, Run("mono", "InstallX509Certificate.exe", Folder, new Dictionary<string, string>(), out output));
            Assert.StartsWith("Could not add certificate:", output);
        }
    }
}
