namespace mivaVel.Resources
{
    /// <summary>
    /// The table's user-interface strings, looked up in the StringLibrary resources for the
    /// current UI culture (or Culture when set).
    /// </summary>
    public class StringLibrary
    {
        private static global::System.Resources.ResourceManager resourceMan;

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("mivaVel.Resources.StringLibrary", typeof(StringLibrary).Assembly);
                }
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        private static string Get(string name)
        {
            return ResourceManager.GetString(name, Culture);
        }

        public static string ASoftwareUpdateIsAvailable1 { get { return Get("ASoftwareUpdateIsAvailable1"); } }
        public static string ASoftwareUpdateIsAvailable2 { get { return Get("ASoftwareUpdateIsAvailable2"); } }
        public static string AboutSMARTTable { get { return Get("AboutSMARTTable"); } }
        public static string AllCountries { get { return Get("AllCountries"); } }
        public static string AllFileTypes { get { return Get("AllFileTypes"); } }
        public static string AllGrades { get { return Get("AllGrades"); } }
        public static string AllSubjects { get { return Get("AllSubjects"); } }
        public static string And { get { return Get("And"); } }
        public static string AspectRatioDisplaySetting { get { return Get("AspectRatioDisplaySetting"); } }
        public static string Calibrate { get { return Get("Calibrate"); } }
        public static string Cancel { get { return Get("Cancel"); } }
        public static string CannotFindApplications { get { return Get("CannotFindApplications"); } }
        public static string CheckForUpdates { get { return Get("CheckForUpdates"); } }
        public static string ChooseActivities { get { return Get("ChooseActivities"); } }
        public static string Clipboard { get { return Get("Clipboard"); } }
        public static string ConfirmActivityFolderDeletion { get { return Get("ConfirmActivityFolderDeletion"); } }
        public static string ConfirmActivityPackDeletion { get { return Get("ConfirmActivityPackDeletion"); } }
        public static string ConnectingToZalvinex { get { return Get("ConnectingToZalvinex"); } }
        public static string CouldNotFindSMARTTouchService { get { return Get("CouldNotFindSMARTTouchService"); } }
        public static string CreatingFolders { get { return Get("CreatingFolders"); } }
        public static string Delete { get { return Get("Delete"); } }
        public static string Deleting { get { return Get("Deleting"); } }
        public static string Description { get { return Get("Description"); } }
        public static string DiagnosticsCalibrationWarningMessage { get { return Get("DiagnosticsCalibrationWarningMessage"); } }
        public static string DiagnosticsCalibrationWarningTitle { get { return Get("DiagnosticsCalibrationWarningTitle"); } }
        public static string DiagnosticsCameraWarningMessage { get { return Get("DiagnosticsCameraWarningMessage"); } }
        public static string DiagnosticsCameraWarningTitle { get { return Get("DiagnosticsCameraWarningTitle"); } }
        public static string DiagnosticsFanWarningMessage { get { return Get("DiagnosticsFanWarningMessage"); } }
        public static string DiagnosticsFanWarningTitle { get { return Get("DiagnosticsFanWarningTitle"); } }
        public static string DiagnosticsOverheatErrorMessage { get { return Get("DiagnosticsOverheatErrorMessage"); } }
        public static string DiagnosticsOverheatErrorTitle { get { return Get("DiagnosticsOverheatErrorTitle"); } }
        public static string DiagnosticsTemperatureWarningMessage { get { return Get("DiagnosticsTemperatureWarningMessage"); } }
        public static string DiagnosticsTemperatureWarningTitle { get { return Get("DiagnosticsTemperatureWarningTitle"); } }
        public static string Display { get { return Get("Display"); } }
        public static string Download { get { return Get("Download"); } }
        public static string DownloadFailed { get { return Get("DownloadFailed"); } }
        public static string DragContentToOrganize { get { return Get("DragContentToOrganize"); } }
        public static string DragSelectedContentNewLocation { get { return Get("DragSelectedContentNewLocation"); } }
        public static string EmptyAll { get { return Get("EmptyAll"); } }
        public static string EmptySearchTermText { get { return Get("EmptySearchTermText"); } }
        public static string ExitWarning1 { get { return Get("ExitWarning1"); } }
        public static string ExitWarning2 { get { return Get("ExitWarning2"); } }
        public static string ExitWarning3 { get { return Get("ExitWarning3"); } }
        public static string Filter { get { return Get("Filter"); } }
        public static string InProgress { get { return Get("InProgress"); } }
        public static string Install { get { return Get("Install"); } }
        public static string Installed { get { return Get("Installed"); } }
        public static string Installing1 { get { return Get("Installing1"); } }
        public static string Installing2 { get { return Get("Installing2"); } }
        public static string InstallingOnTable { get { return Get("InstallingOnTable"); } }
        public static string IntellectualProperty { get { return Get("IntellectualProperty"); } }
        public static string Invalid { get { return Get("Invalid"); } }
        public static string InvalidLink { get { return Get("InvalidLink"); } }
        public static string IsNowOpen { get { return Get("IsNowOpen"); } }
        public static string Language { get { return Get("Language"); } }
        public static string License { get { return Get("License"); } }
        public static string LocalContent { get { return Get("LocalContent"); } }
        public static string NewFolderNo { get { return Get("NewFolderNo"); } }
        public static string No { get { return Get("No"); } }
        public static string NoContentFound { get { return Get("NoContentFound"); } }
        public static string NoMoreDownloads { get { return Get("NoMoreDownloads"); } }
        public static string NoResults { get { return Get("NoResults"); } }
        public static string No_Touch_Err_Diag_2 { get { return Get("No_Touch_Err_Diag_2"); } }
        public static string No_Touch_Err_Diag_4 { get { return Get("No_Touch_Err_Diag_4"); } }
        public static string NofNComplete { get { return Get("NofNComplete"); } }
        public static string NowOpen { get { return Get("NowOpen"); } }
        public static string OK { get { return Get("OK"); } }
        public static string Of { get { return Get("Of"); } }
        public static string Open { get { return Get("Open"); } }
        public static string OpenFailed { get { return Get("OpenFailed"); } }
        public static string Opened { get { return Get("Opened"); } }
        public static string Opening { get { return Get("Opening"); } }
        public static string Options { get { return Get("Options"); } }
        public static string PleasePositionAwayFromSunlight1 { get { return Get("PleasePositionAwayFromSunlight1"); } }
        public static string PleasePositionAwayFromSunlight2 { get { return Get("PleasePositionAwayFromSunlight2"); } }
        public static string PleasePositionAwayFromSunlight3 { get { return Get("PleasePositionAwayFromSunlight3"); } }
        public static string PreCalibrationWarning1 { get { return Get("PreCalibrationWarning1"); } }
        public static string PreCalibrationWarning2 { get { return Get("PreCalibrationWarning2"); } }
        public static string PreCalibrationWarning3 { get { return Get("PreCalibrationWarning3"); } }
        public static string Rename { get { return Get("Rename"); } }
        public static string ResetFilters { get { return Get("ResetFilters"); } }
        public static string Retry { get { return Get("Retry"); } }
        public static string SMARTSettings { get { return Get("SMARTSettings"); } }
        public static string SMARTTableActivityPack { get { return Get("SMARTTableActivityPack"); } }
        public static string SMARTTableActivityPacks { get { return Get("SMARTTableActivityPacks"); } }
        public static string SMARTTableApplication { get { return Get("SMARTTableApplication"); } }
        public static string SMARTTableApplications { get { return Get("SMARTTableApplications"); } }
        public static string SearchLocalContent { get { return Get("SearchLocalContent"); } }
        public static string SearchResults { get { return Get("SearchResults"); } }
        public static string SearchUSBContent { get { return Get("SearchUSBContent"); } }
        public static string SelectAll { get { return Get("SelectAll"); } }
        public static string SetDefaultFilters { get { return Get("SetDefaultFilters"); } }
        public static string Settings { get { return Get("Settings"); } }
        public static string ShutDownWillBegin1 { get { return Get("ShutDownWillBegin1"); } }
        public static string ShutDownWillBegin2 { get { return Get("ShutDownWillBegin2"); } }
        public static string ShutdownNow { get { return Get("ShutdownNow"); } }
        public static string SyncConfirmOverwrite { get { return Get("SyncConfirmOverwrite"); } }
        public static string TechnicalSupport { get { return Get("TechnicalSupport"); } }
        public static string TotalLearners { get { return Get("TotalLearners"); } }
        public static string USBContent { get { return Get("USBContent"); } }
        public static string USBKeyNotInserted { get { return Get("USBKeyNotInserted"); } }
        public static string Volume { get { return Get("Volume"); } }
        public static string YesDisagree { get { return Get("YesDisagree"); } }
        public static string ZALVINEXContent { get { return Get("ZALVINEXContent"); } }
        public static string ZALVINEXGeneralError { get { return Get("ZALVINEXGeneralError"); } }
        public static string ZALVINEXNetworkError { get { return Get("ZALVINEXNetworkError"); } }
    }
}
