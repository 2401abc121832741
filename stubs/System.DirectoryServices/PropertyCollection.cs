// Stand-in for Active Directory and its client library on a machine without a domain.
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices
{
    /// <summary>
    /// The attributes of a directory object, by name without case
    /// </summary>
    public class PropertyCollection
    {
        private readonly Dictionary<string, PropertyValueCollection> m_Values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                if (!m_Values.TryGetValue(propertyName, out PropertyValueCollection values))
                {
                    values = new PropertyValueCollection();
                    m_Values.Add(propertyName, values);
                }
                return values;
            }
        }

        /// <summary>
        /// 'attribute: value' lines of the attributes that have a value
        /// </summary>
        internal IEnumerable<string> Lines()
        {
            return m_Values.Where(p => p.Value.Value != null).Select(p => p.Key + ": " + p.Value.Value);
        }
    }
}
