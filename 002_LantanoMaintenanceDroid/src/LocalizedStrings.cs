/*
 * Implements the core layer's localized-text interface on Android by reading each string from the
 * app's resources whenever a property is read. Nothing is cached, so values follow the resource
 * configuration current at each read. Lang turns the current locale's language into a numeric
 * code. Several property names differ from the resource IDs they read, so renames should be
 * checked against the ID in each getter.
 */
using Android.Content;
using Lantano.Maintenance.Core;

namespace Lantano.Maintenance.Droid
{
    public class LocalizedStrings : ILocalizedStrings
    {
        /// <summary>
        /// The context whose resources every property reads. It is supplied through an internal
        /// constructor, so only this assembly creates instances.
        /// </summary>
        private readonly Context appContext;

        internal LocalizedStrings(Context appContext)
        {
            this.appContext = appContext;
        }

        public int Lang
        {
            get
            {
                // Any missing link in the chain (resources, configuration or locale) gives null,
                // which falls through to the default case.
                string culture = appContext.Resources?.Configuration?.Locale?.Language;

                // For example, language "cs" gives 1029 and "sk" gives 1051; any other language,
                // or null, gives 1033.
                switch (culture)
                {
                    case "cs": return 1029;
                    case "sk": return 1051;
                    default: return 1033;
                }
            }
        }

        /// <summary>
        /// Each property from here on calls GetString on every read. The IDs come from the
        /// generated Resource class, so a removed string fails at compile time.
        /// </summary>
        public string UserConnected => appContext.Resources.GetString(Resource.String.errUserConnected);
        public string UserNotConnected => appContext.Resources.GetString(Resource.String.errUserNotConnected);

        public string NaN => appContext.Resources.GetString(Resource.String.errNaN);

        public string ValueEmpty => appContext.Resources.GetString(Resource.String.errValueIsEmpty);

        /// <summary>
        /// The property reads errNumGreatherThan, which is a different resource from the
        /// border-prefixed one NumGreather0 reads.
        /// </summary>
        public string NumGreatherThan => appContext.Resources.GetString(Resource.String.errNumGreatherThan);

        public string First50 => appContext.Resources.GetString(Resource.String.errFirst50);

        /// <summary>
        /// The property name says Subjects while the resource ID shortens it to Subj.
        /// </summary>
        public string PersonNotInSubjects => appContext.Resources.GetString(Resource.String.errPersonNotInSubj);

        public string RepMeasures => appContext.Resources.GetString(Resource.String.errReportMeasures);

        public string WithoutCatQtyFlag => appContext.Resources.GetString(Resource.String.errSpaceWithoutCatQtyFlag);

        /// <summary>
        /// FilteredForCatInfo reads errFilteredForCat, and WithSerNoInfo below reads
        /// errSpaceWithSrNo; the property names do not match the IDs.
        /// </summary>
        public string FilteredForCatInfo => appContext.Resources.GetString(Resource.String.errFilteredForCat);

        public string WithSerNoInfo => appContext.Resources.GetString(Resource.String.errSpaceWithSrNo);

        public string AttendanceConfirmed => appContext.Resources.GetString(Resource.String.errAttendanceConfirmed);

        public string AttendanceNeeded => appContext.Resources.GetString(Resource.String.errAttendanceNeeded);

        public string PersonNfcNeeded => appContext.Resources.GetString(Resource.String.errPersonNfc);

        public string LocationNfcNeeded => appContext.Resources.GetString(Resource.String.errLocationNfc);

        public string WrongPersonCode => appContext.Resources.GetString(Resource.String.errWrongPersonCode);

        public string WrongLocationCode => appContext.Resources.GetString(Resource.String.errWrongLocationCode);

        public string WrongCode => appContext.Resources.GetString(Resource.String.errWrongCode);

        public string StartSelectedTasks => appContext.Resources.GetString(Resource.String.errStartSelectedTasks);

        public string StartOtherTasks => appContext.Resources.GetString(Resource.String.errStartOtherTasks);

        public string DifferentLocation => appContext.Resources.GetString(Resource.String.errDifferentLocation);

        public string DifferentApprovingPerson => appContext.Resources.GetString(Resource.String.errDifferentApprovingPerson);

        /// <summary>
        /// This getter, like NewVersion, Total, TaskAlreadyStarted and StartTaskDirectly, reads a
        /// resource without the err prefix.
        /// </summary>
        public string AttributeNotFound => appContext.Resources.GetString(Resource.String.AttributeNotFoundInfo);

        public string DurationInfo => appContext.Resources.GetString(Resource.String.errDurationInfo);

        public string NewVersion => appContext.Resources.GetString(Resource.String.NewVersion);

        public string LoverNewValue => appContext.Resources.GetString(Resource.String.errLoverNewVal);

        public string NewValueGreater0 => appContext.Resources.GetString(Resource.String.errNewValGreaterThan0);

        public string UnknownLogin => appContext.Resources.GetString(Resource.String.errUnknownLogin);

        /// <summary>
        /// In both metrics and measurement pairs, the unsuffixed property reads the H resource and
        /// the L property reads the L resource.
        /// </summary>
        public string MetricsReading => appContext.Resources.GetString(Resource.String.errMetricsReadingH);

        public string MetricsReadingL => appContext.Resources.GetString(Resource.String.errMetricsReadingL);

        public string Measurement => appContext.Resources.GetString(Resource.String.errMeasurementH);

        public string MeasurementL => appContext.Resources.GetString(Resource.String.errMeasurementL);

        /// <summary>
        /// Uses a get accessor body, but behaves the same as the expression-bodied properties
        /// around it.
        /// </summary>
        public string NoDataInfo { get => appContext.Resources.GetString(Resource.String.errNoDataInfo); }

        /// <summary>
        /// Reads a border-prefixed resource, as MaxNumValue and NumGreather0 do.
        /// </summary>
        public string NoBelow0 { get => appContext.Resources.GetString(Resource.String.borderNoBelow0); }

        public string Total => appContext.Resources.GetString(Resource.String.Total);

        public string Value => appContext.Resources.GetString(Resource.String.errValue);

        public string Growth => appContext.Resources.GetString(Resource.String.errGrowth);

        public string State => appContext.Resources.GetString(Resource.String.errState);

        public string Confirmed => appContext.Resources.GetString(Resource.String.errConfirmed);

        public string NonConfirmed => appContext.Resources.GetString(Resource.String.errNonConfirmed);

        public string FinishDowntime => appContext.Resources.GetString(Resource.String.errFinishDowntime);

        public string Downtime => appContext.Resources.GetString(Resource.String.errDowntime);

        /// <summary>
        /// Reads the shortened ID errPersonalLocationWC.
        /// </summary>
        public string PersonalLocationWrongCode => appContext.Resources.GetString(Resource.String.errPersonalLocationWC);

        public string MaxNumValue => appContext.Resources.GetString(Resource.String.borderMaxNumVal);

        public string NumGreather0 => appContext.Resources.GetString(Resource.String.borderGreaterThan0);

        public string PersonalLocation => appContext.Resources.GetString(Resource.String.errPersonalLocation);

        public string CannotStartTaskInState => appContext.Resources.GetString(Resource.String.errCannotStartTaskInState);

        public string DifferentCoactionCat => appContext.Resources.GetString(Resource.String.errDifferentCoactionCat);

        public string DifferentCoactionApprove => appContext.Resources.GetString(Resource.String.errDifferentCoactionApprove);

        /// <summary>
        /// Reads the shortened ID errDifferentCoactionAtt.
        /// </summary>
        public string DifferentCoactionAttendance => appContext.Resources.GetString(Resource.String.errDifferentCoactionAtt);

        /// <summary>
        /// Reads TaskStarted, whose ID differs from the property name.
        /// </summary>
        public string TaskAlreadyStarted => appContext.Resources.GetString(Resource.String.TaskStarted);

        /// <summary>
        /// Reads an info-prefixed resource instead of an err one.
        /// </summary>
        public string StartTaskDirectly => appContext.Resources.GetString(Resource.String.infoStartTaskDirectly);

        public string CannotUseAsCoactionTask => appContext.Resources.GetString(Resource.String.errCannotUseasCoactionTask);

        public string CannotStartDiffCatTasks => appContext.Resources.GetString(Resource.String.errCannotStartDiffCatTasks);

        public string CannotStartTaskSooner => appContext.Resources.GetString(Resource.String.errCannotStartTaskSooner);

        /// <summary>
        /// Reads the shortened ID errFinishPrevTaskBeforeStart.
        /// </summary>
        public string FinishPreviousBeforeTaskStart => appContext.Resources.GetString(Resource.String.errFinishPrevTaskBeforeStart);

        public string StartedBySomeoneElse => appContext.Resources.GetString(Resource.String.errStartedByOther);

        /// <summary>
        /// The property name says Tran, while the resource ID it reads says Task.
        /// </summary>
        public string StartMainTranFirst => appContext.Resources.GetString(Resource.String.errStartMainTaskFirst);

        public string NoInternetConnection => appContext.Resources.GetString(Resource.String.errNoInternet);

        /// <summary>
        /// InvalidSID and WrongSID read two distinct resources.
        /// </summary>
        public string InvalidSID => appContext.Resources.GetString(Resource.String.errInvalidSID);

        public string SlowResponse => appContext.Resources.GetString(Resource.String.errSlowResponse);

        public string ServerMaintenance => appContext.Resources.GetString(Resource.String.errServerMaintenance);

        public string CommunicationFailed => appContext.Resources.GetString(Resource.String.errCommunicationFailed);

        public string DbMaintenance => appContext.Resources.GetString(Resource.String.errDatabaseMaintenance);

        public string WrongSID => appContext.Resources.GetString(Resource.String.errWrongSID);

        public string ObsoleteServerVer => appContext.Resources.GetString(Resource.String.errObsoleteServerVer);

        public string ObsoleteAppVer => appContext.Resources.GetString(Resource.String.errObsoleteAppVer);
    }
}
