using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Keeps the document last found for an application window, so the rules are not applied again
    /// while the window shows the same title.
    /// </summary>
    public class RecentFileCache
    {
        private ApplicationInfo cachedApplication;
        private DocumentInfo cachedDocument;
        private bool jumpListFileRetryExceeded;

        /// <summary>
        /// The cached document when the application is the cached one with the same window title;
        /// otherwise the cache is cleared and null returned.
        /// </summary>
        public DocumentInfo GetOrClearFromCache(ApplicationInfo application)
        {
            if (cachedApplication != null &&
                string.Equals(cachedApplication.ProcessName, application.ProcessName, StringComparison.OrdinalIgnoreCase) &&
                cachedApplication.ProcessId == application.ProcessId &&
                cachedApplication.WindowTitle == application.WindowTitle)
            {
                return cachedDocument;
            }

            cachedApplication = null;
            cachedDocument = null;
            jumpListFileRetryExceeded = false;
            return null;
        }

        public void Cache(ApplicationInfo application, DocumentInfo document)
        {
            cachedApplication = application;
            cachedDocument = document;
        }

        /// <summary>
        /// Records that the jump-list tries for the current window are used up, and tells whether
        /// they are; a new window starts with tries left.
        /// </summary>
        public bool CheckJumpListFileRetryExceeded(bool retryExceeded)
        {
            jumpListFileRetryExceeded |= retryExceeded;
            return jumpListFileRetryExceeded;
        }
    }
}
