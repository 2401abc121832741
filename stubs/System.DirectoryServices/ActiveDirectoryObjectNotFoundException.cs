// Stand-in for Active Directory and its client library on a machine without a domain.
namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// Thrown when the domain cannot be found
    /// </summary>
    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message) { }
    }
}
