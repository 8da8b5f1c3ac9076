using System;

using mivaVel.TableWCFServiceReference;

namespace mivaVel.Table.Utilities
{
    /// <summary> 
    /// Interfaces that run on TableApp that access TableUX are located here.
    /// (not that they should be used more throughout)
    /// Other Interfaces, such as the Resource Path Properties, are in FileSystem class
    /// </summary>
    public class Table
    {
        /// <summary>
        /// This function starts the shutdown sequence of the table 60 seconds from the
        /// time of the call.
        /// </summary>
        public static void StartShutdown()
        {
            // A new WCF client is created and disposed for each call. Dispose on a faulted channel
            // can throw and hide the original error.
            using (TableWCFServiceClient altaRen = new TableWCFServiceClient())
            {
                // Failures are not caught here, so they reach the caller. This differs from
                // ShutdownStatus.
                altaRen.StartShutdownCountdown();
            } // using client
        }

        /// <summary>
        /// Stops the shutdown sequence if it hasn't completed yet.
        /// </summary>
        public static void StopShutdown()
        {
            using (TableWCFServiceClient altaRen = new TableWCFServiceClient())
            {
                altaRen.StopShutdownCountdown();
            } // using client
        }

        /// <summary>
        /// Gives status of the shutdown procedure in number of seconds remaining
        /// before shutdown. If ZERO shutdown is being assumed. If CANCELLED (-1)
        /// then shutdown is no longer being assumed or can be assumed
        /// </summary>
        public static int ShutdownStatus
        {
            get
            {
                // Any failure, including the service being unreachable, is reported as -1. That is
                // the same value as a cancelled countdown, so the two cannot be told apart.
                try
                {
                    using (TableWCFServiceClient altaRen = new TableWCFServiceClient())
                    {
                        return altaRen.GetShutdownCountdown();
                    } // using client
                }
                catch (Exception)
                {
                    return -1;
                } // try...catch
            }
        }

        /// <summary>
        /// Shuts down the table.
        /// </summary>
        public static void ShutdownTable()
        {
            using (TableWCFServiceClient altaRen = new TableWCFServiceClient())
            {
                altaRen.ShutdownTable();
            } // using client
        }

        /// <summary>
        /// Determines if the table is on AC power.
        /// </summary>
        /// <returns></returns>
        public static Boolean ACPower
        {
            get
            {
                // Only AC is returned. The battery and low flags are filled by the service but
                // then ignored, and a failure throws.
                Boolean AC = false;
                Boolean BAT = false;
                Boolean LOW = false;

                using (TableWCFServiceClient altaRen = new TableWCFServiceClient())
                {
                    altaRen.GetPowerStatus(ref AC, ref BAT, ref LOW);
                    return AC;
                } // using client
            }
        }

    }
}
