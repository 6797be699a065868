// Stand-in for the host application's client services that the calendar plugins use: saving timelines, colours,
// password protection.
using System.IO;
using System.Text.Json;
using System.Windows.Media;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    public record SavedTimeline(string TimelineKey, long Timestamp);

    /// <summary>Saves timelines: each to DataDir/Timelines/&lt;timeline key&gt;.json, in the form the start reads timelines.</summary>
    public class TimelinesMessageClient(GlobalAppSettings settings)
    {
        public async Task<SavedTimeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            var folder = Path.Combine(settings.GetSnapshot().DataDir(), "Timelines");
            Directory.CreateDirectory(folder);
            var json = JsonSerializer.Serialize(new
            {
                sourceTypeName = timeline.SourceTypeName,
                displayName = timeline.DisplayName,
                timelineKey = timeline.TimelineKey,
                properties = timeline.Properties,
            }, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(Path.Combine(folder, timeline.TimelineKey + ".json"), json, cancellationToken).ConfigureAwait(false);
            return new SavedTimeline(timeline.TimelineKey, DateTime.UtcNow.Ticks);
        }
    }
}

namespace Finkit.ManicTime.Client.Main.Logic
{
    public static class ClientColorHelper
    {
        /// <summary>A colour of the views from 0xAARRGGBB.</summary>
        public static Color FromArgb(int argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
    }
}

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's password protection: it is not here, and the plugins only hold it.</summary>
    public interface IPE
    {
    }

    internal sealed class PasswordProtection : IPE
    {
    }
}
