namespace ClientPlugins.Timelines.GoogleCalendar.Resources
{
    internal static class Resource
    {
        public const string RequiredValidationRule = "This field is required.";
    }
}
