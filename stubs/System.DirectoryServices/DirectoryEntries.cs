// Stand-in for Active Directory and its client library on a machine without a domain:
// the children of a container are the files in its folder (see DirectoryStore).
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace System.DirectoryServices
{
    /// <summary>
    /// The objects in a container
    /// </summary>
    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry m_Parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            m_Parent = parent;
        }

        /// <summary>
        /// A new object in this container; it is stored by its CommitChanges
        /// </summary>
        /// <param name="name">RDN, e.g. 'CN=TestUser1'</param>
        /// <param name="schemaClassName">Object class, e.g. 'user'</param>
        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return new DirectoryEntry(name + "," + m_Parent.DN, schemaClassName, true);
        }

        /// <summary>
        /// Deletes an object of this container
        /// </summary>
        public void Remove(DirectoryEntry entry)
        {
            string file = DirectoryStore.FindObject(DirectoryStore.ContainerFolder(m_Parent.DN), entry.Name);
            if (file == null)
            {
                throw new COMException(DirectoryStore.NoSuchObject);
            }
            File.Delete(file);
        }

        /// <summary>
        /// The container's objects as they are now, so removing while enumerating is safe
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Directory.GetFiles(DirectoryStore.ContainerFolder(m_Parent.DN))
                .Select(f => new DirectoryEntry(Path.GetFileName(f) + "," + m_Parent.DN, null, false))
                .ToList().GetEnumerator();
        }
    }
}
