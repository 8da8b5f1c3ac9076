using System.Threading;

namespace OverlayTcpServer
{
    /// <summary>
    /// Represent a basic guid generator.
    /// <remarks>
    /// The generated guids are unique by app-domain
    /// </remarks>
    /// </summary>
    sealed class GuidGenerator
    {
        /// <summary>
        /// The first value returned is 1, because the counter starts at 0 and is incremented before
        /// it is used.
        /// </summary>
        private static int guid;

        private GuidGenerator()
        { }

        /// <summary>
        /// Generate the next available guid
        /// </summary>
        /// <returns>Generate a next guid</returns>
        public static int GenerateNew()
        {
            // The returned value should come from Increment, because reading guid again afterwards
            // can see another thread's increment.
            Interlocked.Increment(ref guid);
            return guid;
        }
    }
}
