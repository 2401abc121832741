// Stand-in for Active Directory and its client library on a machine without a domain.
namespace System.DirectoryServices
{
    /// <summary>
    /// The value of one attribute
    /// </summary>
    public class PropertyValueCollection
    {
        /// <summary>
        /// The object that was set, or null
        /// </summary>
        public object Value { get; set; }
    }
}
