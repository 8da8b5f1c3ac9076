/*
 * Turns diagnostic codes into ready-to-show dialog content. Factory.GetErrorContent accepts a
 * Codes value or its integer form and picks one of five builders. Each builder fills a new
 * IconDialogContentModel with a message, title and icon, then wraps it in a Content with the code
 * and a severity. Only the overheat and calibration entries get a button, and the overheat entry
 * also ties table shutdown to the dialog's visibility.
 */
using System.Windows;

using mivaVel.Resources;
using mivaVel.Table.Utilities;

using ActivityCenter.DialogDomain;
using ActivityCenter.Resources;
using ImageLibrary = ActivityCenter.Resources.ImageLibrary;

namespace ActivityCenter.Diagnostics
{
    /// <summary>
    /// Read-only bundle of one diagnostic result. Its three fields are set once in the constructor
    /// and only exposed through getters.
    /// </summary>
    public class Content
    {
        private Codes m_error;

        private Severity m_severity;

        private IconDialogContentModel m_model;

        public Content(Codes error, Severity severity, IconDialogContentModel model)
        {
            m_error = error;
            m_severity = severity;
            m_model = model;
        }

        /// <summary>
        /// Numeric form of Error; passing it to GetErrorContent(int) casts it back to the same enum
        /// member.
        /// </summary>
        public int Code
        {
            get
            {
                return (int)m_error;
            }
        }

        public Codes Error
        {
            get
            {
                return m_error;
            }
        }

        public Severity Severity
        {
            get
            {
                return m_severity;
            }
        }

        public IconDialogContentModel Model
        {
            get
            {
                return m_model;
            }
        }
    }

    public class Factory
    {
        /// <summary>
        /// The int is cast without a range check. A number matching no Codes member reaches the
        /// default branch and yields fan-warning content.
        /// </summary>
        public static Content GetErrorContent(int code)
        {
            return GetErrorContent((Codes) code);
        }

        /// <summary>
        /// Every call builds a new model, so two returned Content objects never share event
        /// handlers.
        /// </summary>
        public static Content GetErrorContent(Codes error)
        {
            switch (error)
            {
               case Codes.CriticalOverheatError:
                    return BuildCriticalOverheatError();

               case Codes.HighTemperatureWarning:
                    return BuildHighTemperatureWarning();

               case Codes.CameraMalfunctionWarning:
                    return BuildCameraMalfunctionWarning();

               case Codes.CalibrationWarning:
                    return BuildCalibrationWarning();

               // The fan warning also serves as the fallback for any code not listed above.
               case Codes.FanMalfunctionWarning:
               default:
                    return BuildFanMalfunctionWarning();
            }
        }

        private static Content BuildCriticalOverheatError()
        {
            IconDialogContentModel model = new IconDialogContentModel();
            model.Message = StringLibrary.DiagnosticsOverheatErrorMessage;
            model.Title = StringLibrary.DiagnosticsOverheatErrorTitle;
            model.Icon = ImageLibrary.Diagnostics.Table442i.Icons.Overheated;
            // Showing the dialog calls StartShutdown and hiding it calls StopShutdown. NewValue is
            // unboxed to bool because visibility changes carry a bool.
            model.IsVisibleChanged += (o, s) =>
            {
                if ((bool)s.NewValue)
                {
                    Table.StartShutdown();
                }
                else
                {
                    Table.StopShutdown();
                }
            };
            model.ButtonText = StringLibrary.ShutdownNow;
            // The button calls ShutdownTable directly instead of going through the visibility
            // handler.
            model.ButtonClicked = (sender, args) =>
            {
                Table.ShutdownTable();
            };

            // Only this entry is CriticalError. Temperature and camera are CriticalWarning, while
            // calibration and fan are NonCriticalWarning.
            return new Content(Codes.CriticalOverheatError, Severity.CriticalError, model);
        }

        private static Content BuildHighTemperatureWarning()
        {
            IconDialogContentModel model = new IconDialogContentModel();
            model.Message = StringLibrary.DiagnosticsTemperatureWarningMessage;
            model.Title = StringLibrary.DiagnosticsTemperatureWarningTitle;
            // Neither ButtonText nor ButtonClicked is set here, so those stay at the model's
            // defaults.
            model.Icon = ImageLibrary.Diagnostics.Table442i.Icons.Warning;

            return new Content(Codes.HighTemperatureWarning, Severity.CriticalWarning, model);
        }

        private static Content BuildCameraMalfunctionWarning()
        {
            IconDialogContentModel model = new IconDialogContentModel();
            model.Message = StringLibrary.DiagnosticsCameraWarningMessage;
            model.Title = StringLibrary.DiagnosticsCameraWarningTitle;
            model.Icon = ImageLibrary.Diagnostics.Table442i.Icons.Warning;

            return new Content(Codes.CameraMalfunctionWarning, Severity.CriticalWarning, model);
        }

        private static Content BuildCalibrationWarning()
        {
            IconDialogContentModel model = new IconDialogContentModel();
            model.Message = StringLibrary.DiagnosticsCalibrationWarningMessage;
            model.Title = StringLibrary.DiagnosticsCalibrationWarningTitle;
            model.Icon = ImageLibrary.Diagnostics.Table442i.Icons.Sick;
            model.ButtonText = StringLibrary.Calibrate;
            // The calibration button goes through the controller singleton rather than Table.
            model.ButtonClicked = (sender, args) =>
            {
                ActivityCenterController.Instance.LaunchCalibration();
            };

            return new Content(Codes.CalibrationWarning, Severity.NonCriticalWarning, model);
        }

        private static Content BuildFanMalfunctionWarning()
        {
            IconDialogContentModel model = new IconDialogContentModel();
            model.Message = StringLibrary.DiagnosticsFanWarningMessage;
            model.Title = StringLibrary.DiagnosticsFanWarningTitle;
            model.Icon = ImageLibrary.Diagnostics.Table442i.Icons.Sick;

            return new Content(Codes.FanMalfunctionWarning, Severity.NonCriticalWarning, model);
        }
    }
}
