namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>
/// The source type and the timeline type use the same identifier.
/// </summary>
public class ExchangeCalendarLoaderPluginConstants
{
	/// <summary>
	/// The plugin registration repeats this value as a literal, so the two must stay equal.
	/// </summary>
	public const string SourceTypeName = "ManicTime/ExchangeCalendar";

	public const string TimelineTypeName = "ManicTime/ExchangeCalendar";
}
