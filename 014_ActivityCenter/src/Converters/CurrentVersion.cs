/*
 * Acts as a do-nothing IConverter for the version given at construction: CheckVersion accepts only
 * that exact string, and Serialize and Deserialize always report success.
 */
using mivaVel.ContentConverter;

namespace Converters
{
    internal class CurrentVersion : IConverter
    {
        private string m_CurrentVersion;

        public CurrentVersion(string ver)
        {
            m_CurrentVersion = ver;
        }

        public bool CheckVersion(string dir, string ver)
        {
            if (ver != m_CurrentVersion)
            {
                return false;
            }
            return true;
        }

        public bool Deserialize(string dir)
        {
            return true;
        }

        public bool Serialize(string dir)
        {
            return true;
        }
    }
}
