/*
 * Handles content already at version 2.5. CheckVersion accepts only "2.5", and Deserialize and
 * Serialize return true without reading or writing, so such content passes through unchanged.
 */
using mivaVel.ContentConverter;

namespace Converters
{
    class CurrentVersion : IConverter
    {
        private const string VERSION = "2.5";

        #region IConverter Members

        //this doesn't really convert
        public bool CheckVersion(string dir, string ver)
        {
            if (ver != VERSION)
                return false;
            return true;
        }

        //this doesn't really convert
        public bool Deserialize(string dir)
        {
            return true;
        }

        //this doesn't really convert
        public bool Serialize(string dir)
        {
            return true;
        }

        #endregion

    }
}
