using System;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Provides an <see cref="AutomaticDestination"/> instance with
    /// a timestamp when it was last accessed.
    /// </summary>
    public class AutomaticDestinationWithTimestamp
    {
        #region public

        /// <summary>
        /// Creates the new instance.
        /// </summary>
        public AutomaticDestinationWithTimestamp(AutomaticDestination automaticDestination, DateTime timestamp)
        {
            // Both values are stored as given, and no check is made for a null destination.
            AutomaticDestination = automaticDestination;
            // This timestamp is supplied by the caller and is not read from the destination
            // itself.
            Timestamp = timestamp;
        }

        /// <summary>
        /// The <see cref="AutomaticDestination" /> instance.
        /// </summary>
        public AutomaticDestination AutomaticDestination { get; }

        /// <summary>
        /// The timestamp when <see cref="AutomaticDestination" /> was last accessed itself.
        /// </summary>
        public DateTime Timestamp { get; }

        #endregion
    }
}
