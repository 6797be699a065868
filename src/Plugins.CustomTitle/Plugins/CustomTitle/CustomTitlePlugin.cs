/*
 * Prepares the plugin's rules file and keeps jump-list tracking in step with global settings. On
 * construction it moves a legacy rules file from the data directory to the title retriever's local
 * rules path, and writes an empty rules file there if none exists. It then subscribes to settings
 * changes and applies the current snapshot, so the jump-list retriever's enabled flag is set at
 * once and again on each change. Dispose ends the subscription and disposes the title retriever.
 */
using System;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using System.IO;
using JumpList;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Plugins;

namespace Plugins.CustomTitle;

[Plugin]
public class CustomTitlePlugin : IDisposable
{
	private readonly CustomTitleRetreiver titleRetreiver;
	private readonly JumpListRecentFileRetriever recentFileRetriever;
	private readonly IDisposable settingsSubscription;

	public CustomTitlePlugin(
        GlobalAppSettings appSettings,
        JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        recentFileRetriever = jumpListRecentFileRetriever;
        var snapshot = appSettings.GetSnapshot();

        void ApplySettings(IGlobalAppSettingsSnapshot settings)
        {
            // A missing or null setting counts as disabled.
            var isEnabled = settings.Get<bool?>(Setting.JumpListEnabledKey);
            recentFileRetriever.SetIsEnabled(isEnabled ?? false);
        }

        void MigrateRulesFile(string oldPath, string newPath)
        {
            try
            {
                if (!File.Exists(oldPath))
                    return;

                // A legacy file equal to the empty template is deleted. Otherwise it is moved if
                // the target is absent, or replaces a target that equals the empty template. A
                // target with other content leaves the legacy file in place.
                if (File.ReadAllText(oldPath) == Resource.EmptyRulesFile)
                    File.Delete(oldPath);
                else if (!File.Exists(newPath))
                {
                    // File.Move does not create the destination directory.
                    EnsureDirectory(newPath);
                    File.Move(oldPath, newPath);
                }
                else if (File.ReadAllText(newPath) == Resource.EmptyRulesFile)
                {
                    // File.Move throws if the destination exists, so the empty target is removed
                    // first.
                    File.Delete(newPath);
                    File.Move(oldPath, newPath);
                }
            }
            catch(Exception e) { ApplicationLog.WriteError(e); }
        }

        void CreateRulesFileIfMissing(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    EnsureDirectory(path);
                    File.WriteAllText(path, Resource.EmptyRulesFile);
                    ApplicationLog.WriteInfo(Setting.CreatedRulesFileMessage, path);
                }
            }
            catch (Exception e) { ApplicationLog.WriteError(e); }
        }

		static void EnsureDirectory(string filePath)
		{
			var directory = Path.GetDirectoryName(filePath);
			// GetDirectoryName returns null for a root path, which has nothing to create.
			if (directory != null && !Directory.Exists(directory))
				_ = Directory.CreateDirectory(directory);
		}

        titleRetreiver = customTitleRetreiver;
		// Migration runs first so that a moved legacy file passes the existence check and no empty
		// file is written over its place.
		MigrateRulesFile(Path.Combine(snapshot.DataDir(), Setting.LegacyRulesFileName), titleRetreiver.GetLocalRulesFilePath());
        CreateRulesFileIfMissing(titleRetreiver.GetLocalRulesFilePath());
		// Subscribing before the snapshot is applied means a change made after the snapshot was
		// taken is still delivered.
		settingsSubscription = appSettings.SafeSubscribe(ApplySettings);
		ApplySettings(snapshot);
	}

	public void Dispose()
	{
		settingsSubscription.Dispose();
        titleRetreiver.Dispose();
	}
}

static class Setting
{
	public const string JumpListEnabledKey = "DocumentScraperJumpListEnabled";
	public const string LegacyRulesFileName = WithoutBackup.bd;
	public const string CreatedRulesFileMessage = "Created empty document scrape rules file @ {0}";
}
