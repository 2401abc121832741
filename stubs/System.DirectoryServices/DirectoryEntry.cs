// Stand-in for Active Directory and its client library on a machine without a domain:
// an object is a text file in its container's folder (see DirectoryStore).
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// A directory object, bound lazily: nothing is read or checked until it is used
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        private readonly string m_SchemaClassName;
        private bool m_IsNew;
        // The object's file, once it has been found or written
        private string m_File;

        /// <param name="path">LDAP://&lt;DN&gt;</param>
        public DirectoryEntry(string path) : this(path.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? path.Substring("LDAP://".Length) : path, null, false) { }

        internal DirectoryEntry(string dn, string schemaClassName, bool isNew)
        {
            DN = dn;
            m_SchemaClassName = schemaClassName;
            m_IsNew = isNew;
            Children = new DirectoryEntries(this);
        }

        internal string DN { get; }

        /// <summary>
        /// First RDN of the DN, e.g. 'CN=TestUser1'
        /// </summary>
        public string Name => DN.Split(',')[0];

        private string ParentDN => DN.Substring(Name.Length + 1);

        public DirectoryEntries Children { get; }

        public PropertyCollection Properties { get; } = new PropertyCollection();

        /// <summary>
        /// Writes the object's file. A new object must not exist yet; a new user without
        /// userAccountControl is created disabled, with no password required.
        /// </summary>
        public void CommitChanges()
        {
            if (m_IsNew)
            {
                string folder = DirectoryStore.ContainerFolder(ParentDN);
                if (DirectoryStore.FindObject(folder, Name) != null)
                {
                    throw new COMException("The object already exists.");
                }
                if (m_SchemaClassName == "user" && Properties["userAccountControl"].Value == null)
                {
                    Properties["userAccountControl"].Value = 0x222;
                }
                m_File = Path.Combine(folder, Name);
                m_IsNew = false;
            }
            else
            {
                m_File ??= DirectoryStore.FindObject(DirectoryStore.ContainerFolder(ParentDN), Name);
                if (!File.Exists(m_File))
                {
                    throw new COMException(DirectoryStore.NoSuchObject);
                }
            }
            File.WriteAllLines(m_File, new[] { "dn: " + DN, "objectClass: " + m_SchemaClassName }.Concat(Properties.Lines()));
        }

        /// <summary>
        /// Calls a method of the object; only SetPassword, on a committed object, is known
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            if (!string.Equals(methodName, "SetPassword", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("Unknown name.");
            }
            if (m_IsNew)
            {
                throw new COMException(DirectoryStore.NoSuchObject);
            }
            Properties["unicodePwd"].Value = args[0];
            CommitChanges();
            return null;
        }

        public void Dispose() { }
    }
}
