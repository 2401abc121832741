// Stand-in for Active Directory and its client library on a machine without a domain:
// the domain is the DNS name in the environment variable USERDNSDOMAIN.
namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// The domain this computer and the current user belong to
    /// </summary>
    public class Domain
    {
        private Domain(string name)
        {
            Name = name;
        }

        /// <summary>
        /// DNS name of the domain, e.g. 'corp.example.com'
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The domain the computer is joined to
        /// </summary>
        public static Domain GetComputerDomain()
        {
            return GetCurrentDomain();
        }

        /// <summary>
        /// The domain of the current user
        /// </summary>
        /// <exception cref="ActiveDirectoryObjectNotFoundException">USERDNSDOMAIN is unset or empty</exception>
        public static Domain GetCurrentDomain()
        {
            string name = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (string.IsNullOrEmpty(name))
            {
                throw new ActiveDirectoryObjectNotFoundException("Current security context is not associated with an Active Directory domain or forest.");
            }
            return new Domain(name);
        }
    }
}
