// Stand-in for Active Directory and its client library on a machine without a domain:
// the directory is the folder named by DIRECTORY_STORE, one folder per container named by its
// DN in lower case, one text file per object named by its RDN.
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// The folder that holds the directory
    /// </summary>
    internal static class DirectoryStore
    {
        internal const string NoSuchObject = "There is no such object on the server.";

        /// <summary>
        /// Folder of an existing container. CN=Users and CN=Computers of the domain always exist;
        /// any other container only once its folder has been made.
        /// </summary>
        /// <param name="dn">Container DN</param>
        internal static string ContainerFolder(string dn)
        {
            string store = Environment.GetEnvironmentVariable("DIRECTORY_STORE");
            if (string.IsNullOrEmpty(store))
            {
                throw new COMException("The server is not operational.");
            }
            string key = dn.ToLowerInvariant();
            string folder = Path.Combine(store, key);
            if (!Directory.Exists(folder))
            {
                string domainDN = "dc=" + Domain.GetCurrentDomain().Name.ToLowerInvariant().Replace(".", ",dc=");
                if (key != "cn=users," + domainDN && key != "cn=computers," + domainDN)
                {
                    throw new COMException(NoSuchObject);
                }
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// File of an object in a container folder; RDNs compare without case, as in the directory
        /// </summary>
        /// <returns>The file path, or null if there is no such object</returns>
        internal static string FindObject(string folder, string rdn)
        {
            return Directory.GetFiles(folder).FirstOrDefault(f => string.Equals(Path.GetFileName(f), rdn, StringComparison.OrdinalIgnoreCase));
        }
    }
}
