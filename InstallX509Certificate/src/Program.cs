/*
 * Loads a certificate file from the working folder and adds it to the local machine's trusted
 * publisher store, returning 0 on success, or -1 after printing the error message on any failure.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace InstallX509Certificate
{
    class Program
    {
        static int Main(string[] args)
        {
            int rc = 0;
            X509Certificate2 cert;

            var certStore = new X509Store(StoreName.TrustedPublisher, StoreLocation.LocalMachine);

            try { 
                // Resolved against the working folder; a missing or unreadable file lands in the
                // catch too.
                cert = new X509Certificate2("AgilentCredentials.cer", (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
                certStore.Open(OpenFlags.ReadWrite); 
                certStore.Add(cert);  
                
            }  
            catch (Exception e)
            { 
                Console.WriteLine("Could not add certificate: {0}", e.Message); rc = -1; 
            }
            finally { 
                // Runs on both paths, even when Open never succeeded, so the store handle is
                // always released.
                certStore.Close(); 
            }


            return rc;
        }
    }
}
