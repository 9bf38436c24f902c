/*
 * Supplies a language code and read-only user-facing texts, so core code shows status, validation
 * and error messages without literal strings. Each member only returns a string, so
 * implementations decide the wording per language.
 */
namespace Lantano.Maintenance.Core
{
    public interface ILocalizedStrings
    {
        /// <summary>
        /// Integer language identifier; its values are fixed by the implementation.
        /// </summary>
        int Lang { get; }

        /// <summary>
        /// Connection status texts.
        /// </summary>
        string UserConnected { get; }
        string UserNotConnected { get; }

        /// <summary>
        /// Messages for invalid numeric or empty input.
        /// </summary>
        string NaN { get; }
        string ValueEmpty { get; }
        string NumGreatherThan { get; }
        string First50 { get; }
        string PersonNotInSubjects { get; }
        string RepMeasures { get; }
        string WithoutCatQtyFlag { get; }
        string FilteredForCatInfo { get; }
        string WithSerNoInfo { get; }
        string AttendanceConfirmed { get; }
        string AttendanceNeeded { get; }
        string PersonNfcNeeded { get; }
        string LocationNfcNeeded { get; }
        string WrongPersonCode { get; }
        string WrongLocationCode { get; }
        string WrongCode { get; }
        string StartSelectedTasks { get; }
        string StartOtherTasks { get; }
        string DifferentLocation { get; }
        string DifferentApprovingPerson { get; }
        string AttributeNotFound { get; }
        string DurationInfo { get; }
        string NewVersion { get; }
        string LoverNewValue { get; }
        string NewValueGreater0 { get; }
        string UnknownLogin { get; }
        string MetricsReading { get; }
        string MetricsReadingL { get; }
        string Measurement { get; }
        string MeasurementL { get; }
        string NoDataInfo { get; }
        string NoBelow0 { get; }
        string Total { get; }
        string Value { get; }
        string Growth { get; }
        string State { get; }

        string Confirmed { get; }
        string NonConfirmed { get; }
        string FinishDowntime { get; }
        string Downtime { get; }
        string PersonalLocationWrongCode { get; }
        string MaxNumValue { get; }
        string NumGreather0 { get; }
        string PersonalLocation { get; }

        /// <summary>
        /// Reasons given when starting a task or a set of tasks is refused.
        /// </summary>
        string CannotStartTaskInState { get; }
        string DifferentCoactionCat { get; }
        string DifferentCoactionApprove { get; }
        string DifferentCoactionAttendance { get; }
        string TaskAlreadyStarted { get; }
        string StartTaskDirectly { get; }
        string CannotUseAsCoactionTask { get; }
        string CannotStartDiffCatTasks { get; }
        string CannotStartTaskSooner { get; }
        string FinishPreviousBeforeTaskStart { get; }
        string StartedBySomeoneElse { get; }
        string StartMainTranFirst { get; }
        /// <summary>
        /// Communication, session and version mismatch errors.
        /// </summary>
        string NoInternetConnection { get; }
        string InvalidSID { get; }
        string SlowResponse { get; }
        string ServerMaintenance { get; }
        string CommunicationFailed { get; }
        string DbMaintenance { get; }
        string WrongSID { get; }
        string ObsoleteServerVer { get; }
        string ObsoleteAppVer { get; }
    }
}
