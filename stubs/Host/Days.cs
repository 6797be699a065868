// Stand-in for the host application's day helpers: day numbers (a count of days, since 0001-01-01) and the day start shift.
using System.Globalization;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;

namespace Finkit.ManicTime.Shared.DayStartShifting
{
    /// <summary>How long after midnight the user's day starts.</summary>
    public readonly record struct DayStartShift(TimeSpan Value)
    {
        public static implicit operator TimeSpan(DayStartShift shift) => shift.Value;
    }

    public static class DayStartShiftHelper
    {
        /// <summary>The "DayStartShift" setting (hh:mm:ss), none when it is not set.</summary>
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot) =>
            new(TimeSpan.Parse(snapshot.Get<string>("DayStartShift") ?? "00:00:00", CultureInfo.InvariantCulture));

        /// <summary>The start of the day number (days since 0001-01-01) with the shift applied.</summary>
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) =>
            DateOnly.FromDayNumber(day).ToDateTime(TimeOnly.MinValue) + dayStartShift;

        /// <summary>The end of the day number, which is the start of the next day.</summary>
        public static DateTime AsEndDateTime(this int day, TimeSpan dayStartShift) => day.AsStartDateTime(dayStartShift).AddDays(1);

        /// <summary>The start of the shifted day that holds the time.</summary>
        public static DateTime AsStartDate(this DateTime time, TimeSpan dayStartShift) => (time - dayStartShift).Date + dayStartShift;

        /// <summary>The clock time that a time of the shifted day stands for: a day's start gives that day's midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}

namespace Finkit.ManicTime.Common
{
    public static class DateTimeHelper
    {
        /// <summary>A time read as it was stored, as local time.</summary>
        public static DateTime FromUnshiftedDateTime(this DateTime time) => time.Kind == DateTimeKind.Utc ? time.ToLocalTime() : time;
    }

    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(int day, TimeSpan dayStartShift) => day.AsStartDateTime(dayStartShift);

        public static DateTime AsEndDateTime(int day, TimeSpan dayStartShift) => day.AsEndDateTime(dayStartShift);
    }
}

namespace Finkit.ManicTime.Instants
{
    /// <summary>A day number (days since 0001-01-01) with the day start shift it is read with.</summary>
    public readonly record struct DayStamp(int Day, TimeSpan DayStartShift)
    {
        public static DayStamp FromInt(int day) => new(day, TimeSpan.Zero);

        public DateTime ToDateTime() => Day.AsStartDateTime(DayStartShift);
    }
}

namespace Finkit.ManicTime.Shared.Time
{
    using Finkit.ManicTime.Instants;

    public static class DayStampExtensions
    {
        /// <summary>The day read with the day start shift of the settings.</summary>
        public static DayStamp SelectFromSettings(this DayStamp day, GlobalAppSettings settings) =>
            day with { DayStartShift = settings.GetSnapshot().GetDayStartShift() };
    }
}
