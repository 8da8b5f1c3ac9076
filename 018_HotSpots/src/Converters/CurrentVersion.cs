/*
 * Stands for the current 2.5 format. CheckVersion matches only "2.5", and Deserialize and
 * Serialize succeed without reading or writing anything, so content at 2.5 is left untouched.
 */
using mivaVel.ContentConverter;

namespace Converters
{
    class CurrentVersion : IConverter
    {
        private const string VERSION = "2.5";

        public bool CheckVersion(string dir, string ver)
        {
            if (ver != VERSION)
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
