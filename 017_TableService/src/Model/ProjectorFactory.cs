/*
 * Chooses the projector implementation from the PROJECTOR::NAME hardware setting, lowering it
 * first so the comparison ignores case. "casio" yields CasioProjector, while "cosmo", any other
 * name or a missing setting yields CosmoProjector. Each outcome writes a log entry naming the
 * branch taken.
 */
using System;
using Table_Service.Model;
using System.Management;

namespace Table_Service.Model
{
    public class ProjectorFactory
    {
        private const string PROJECTOR_NAME = "PROJECTOR::NAME";
        private const string CASIO = "casio";
        private const string COSMO = "cosmo";

        public static IProjector CreateProjector()
        {
            LogModel.Instance.Entry("ProjectorFactory", "CreateProjector", "Started");
            string lowerCaseName = HardwareConfiguration.GetInfo(PROJECTOR_NAME);
            // A null setting is left as is and falls through to the default branch.
            if (lowerCaseName != null)
            {
                lowerCaseName = lowerCaseName.ToLower();
            }

            if (lowerCaseName == CASIO)
            {
                LogModel.Instance.Entry("ProjectorFactory", "CreateProjector", "Casio Selected");
                return new CasioProjector();
            }
            else if (lowerCaseName == COSMO)
            {
                LogModel.Instance.Entry("ProjectorFactory", "CreateProjector", "Cosmo Selected");
                return new CosmoProjector();
            }
            else
            {
                LogModel.Instance.Entry("ProjectorFactory", "CreateProjector", "Default Cosmo Selected");
                return new CosmoProjector();
            }
        }

    }
}
