using Chimera.Common;

namespace Chimera.ViewModels.Analytics
{
    /// <summary>
    /// A helper class that contains the fields for data acquisition supported actions.
    /// </summary>
    public class DataAcquisitionHelper
    {
        #region PublicProperties
        /// <summary>
        /// true, if the navigation is from home screen.
        /// </summary>
        public static bool FromHomeScreen { get; set; }

        /// <summary>
        /// true, if manual quad is edited.
        /// </summary>
        public static bool ManualQuadEdited { get; set; }

        /// <summary>
        /// Timespan of duration in seconds while taking a picture to rectify.
        /// </summary>
        public static double CameraRectifyTime { get; set; }

        /// <summary>
        /// Timespan of duration in seconds while taking a picture to enhance.
        /// </summary>
        public static double CameraEnhanceTime { get; set; }

        /// <summary>
        /// Rectify Error information.
        /// </summary>
        public static string RectifyError { get; set; }

        /// <summary>
        /// Enhance Error information.
        /// </summary>
        public static string EnhanceError { get; set; }

        /// <summary>
        /// auto to manual mode switch up time - how long the user clicked on this switch
        /// to the time it opened resulting page - the camera captured page or review page accordingly.
        /// </summary>
        public static double AutoToManualSwitchTime { get; set; }

        /// <summary>
        /// Camera Mode selected by the user (Auto or Manual).
        /// </summary>
        public static string CameraMode { get; set; }

        /// <summary>
        /// Required if the device has Flash capabilities. (Torch, ON, OFF)
        /// </summary>
        public static string CameraFlashMode { get; set; }

        /// <summary>
        /// Navigation Information for the anayltics - to understand the navigation by the user.
        /// </summary>
        public static string NavigationInfo { get; set; }

        #endregion

        #region Data Acquisition

        /// <summary>
        /// updates the Navigating screens for data analytics.
        /// </summary>
        /// <param name="page"></param>
        public static void SetNavigationInfo(string page)
        {
            // The first page starts the trail with a prefix, and later pages are appended with
            // '>'. For example: "Navigation Information - Home>Scan". Nothing here resets it.
            if (NavigationInfo == string.Empty || NavigationInfo == null)
            {
                NavigationInfo = "Navigation Information - " + page;
            }
            else
            {
                NavigationInfo += ">" + page;
            }
        }

        /// <summary>
        /// Updates the Applied AutoX features success or Failure.
        /// </summary>
        /// <param name="AutoXFeature"></param>
        /// <param name="Result"></param>
        public static void UpdateAutoProcessingResults(string AutoXFeature, int Result)
        {
            // Only 0 is reported as success. Any other value, including a negative one, is
            // reported as "Failed".
            if (Result == 0)
            {
                DataAcquisitionService.Instance.TrackEventInformation(AnalyticsCategory.ImageAutoProcessing, AutoXFeature, "Success", 0);
            }
            else
            {
                DataAcquisitionService.Instance.TrackEventInformation(AnalyticsCategory.ImageAutoProcessing, AutoXFeature,
                        "Failed", 0);
            }
        }

        /// <summary>
        /// Update all the camera usage details to the analytics.
        /// </summary>
        public static void UpdateCameraAnalytics()
        {
            // This reads static state set elsewhere. The category depends on FromHomeScreen. The
            // switch time and error texts are cleared after sending, so each is reported once.
            // Mode, flash mode and the rectify and enhance times are not cleared, so a later call
            // sends them again. A zero time is reported as "0-1".
            IDataAcquisitionService dataAcquisitionService = DataAcquisitionService.Instance;

            string cat = FromHomeScreen ? AnalyticsCategory.StartScan : AnalyticsCategory.AddPages;
            dataAcquisitionService.TrackEventInformation(cat, "Camera", CameraMode, 0);
            dataAcquisitionService.TrackEventInformation(cat, "Camera", CameraFlashMode, 0);

            if (CameraMode == AnalyticsLabel.CameraManual)
            {

                dataAcquisitionService.TrackEventInformation(cat, "Camera",
                    ManualQuadEdited ? AnalyticsLabel.ManualQuadEdited : AnalyticsLabel.ManualQuadNotEdited, 0);


                // if the camera mode is manual, while taking a picture, automode is switched
                // this is to captured the total timespan of the mode switch.
                if (AutoToManualSwitchTime > 0)
                {
                    dataAcquisitionService.TrackEventInformation(cat, "Camera",
                        $"{AnalyticsLabel.SwitchFromAutoModeTime} {BucketingHelper(AutoToManualSwitchTime)} seconds", 0);
                    // Cleared so the same switch time is not reported on the next capture.
                    AutoToManualSwitchTime = 0;
                }
            }

            // data for rectification and enhancement duration.
            dataAcquisitionService.TrackEventInformation(cat, "Camera",
                $"{AnalyticsLabel.CameraRectifyTime} {BucketingHelper(CameraRectifyTime)} seconds", 0);
            dataAcquisitionService.TrackEventInformation(cat, "Camera",
                $"{AnalyticsLabel.CameraEnhanceTime} {BucketingHelper(CameraEnhanceTime)} seconds", 0);

            if (!string.IsNullOrEmpty(RectifyError))
            {
                dataAcquisitionService.TrackEventInformation(cat, "Camera",
                    $"{AnalyticsLabel.RectifyFailed} \"{RectifyError}\"", 0);
                // Cleared so the same error is not reported again.
                RectifyError = null;
            }

            if (!string.IsNullOrEmpty(EnhanceError))
            {
                dataAcquisitionService.TrackEventInformation(cat, "Camera",
                    $"{AnalyticsLabel.EnhanceFailed} \"{EnhanceError}\"", 0);
                EnhanceError = null;
            }
        }


        /// <summary>
        /// Helper function for artificial bucketing of fields.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string BucketingHelper(int value)
        {
            // Values up to 5, including negatives, are reported as their own number. Above that,
            // ranges include their upper bound: 12 gives "11-15", and 151 gives "more than 150".
            if (value <= 5)
            {
                return value.ToString();
            }
            else if (value <= 10)
            {
                return "6-10";
            }
            else if (value <= 15)
            {
                return "11-15";
            }
            else if (value <= 20)
            {
                return "16-20";
            }
            else if (value <= 25)
            {
                return "21-25";
            }
            else if (value <= 30)
            {
                return "26-30";
            }
            else if (value <= 40)
            {
                return "31-40";
            }
            else if (value <= 50)
            {
                return "41-50";
            }
            else if (value <= 75)
            {
                return "51-75";
            }
            else if (value <= 100)
            {
                return "76-100";
            }
            else if (value <= 150)
            {
                return "101-150";
            }

            return "more than 150";
        }

        public static string BucketingHelper(double value)
        {
            // One-second buckets come first, then five-second ones, each including its upper
            // bound. 2.0 gives "1-2", 0 and negatives give "0-1", and 29.5 gives "25-30".
            for (int i = 1; i < 30; i++)
            {
                if (value <= i)
                {
                    return $"{i - 1}-{i}";
                }
            }
            for (int i = 30; i < 100; i += 5)
            {
                if (value <= i)
                {
                    return $"{i - 5}-{i}";
                }
            }

            return "more than 100";
        }

        #endregion
    }
}
