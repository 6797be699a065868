/*
 * Holds an Office 365 access token, its UTC expiry, the account email and a serialized token
 * cache, filled through a constructor, from an MSAL AuthenticationResult, or from values stored on
 * an ExchangeCalendarTimeline.
 */
using System;
using System.Linq;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365Credentials
{
    internal DateTimeOffset ValidUntilUtc { get; private set; }

    internal string AccessToken { get; private set; }

    internal string Email { get; private set; }

    internal byte[] SerializedTokenCache { get; private set; }

    internal string SerializedTokenCacheFormat { get; private set; }


    /// <summary>
    /// This constructor leaves SerializedTokenCacheFormat unset, so it stays null.
    /// </summary>
    public Office365Credentials(DateTimeOffset validUntilUtc, string accessToken, string email, byte[] serializedTokenCache)
    {
        this.ValidUntilUtc = validUntilUtc;
        this.Email = email;
        this.AccessToken = accessToken;
        this.SerializedTokenCache = serializedTokenCache;
    }

    public Office365Credentials() { }

    public void SetGlobalCredentials(AuthenticationResult authResult, byte[] serializedTokenCache, string serializedTokenCacheFormat)
    {
        // ExpiresOn is converted to UTC so ValidUntilUtc matches its name and compares directly
        // with other UTC times.
        this.ValidUntilUtc = authResult.ExpiresOn.ToUniversalTime();
        this.AccessToken = authResult.AccessToken;
        // The email is taken from the signed-in account's username.
        this.Email = authResult.Account.Username;
        this.SerializedTokenCacheFormat = serializedTokenCacheFormat;
        this.SerializedTokenCache = serializedTokenCache;
    }

    // Read from plugin options
    public void SetGlobalCredentialsFromTimelineOptions(ExchangeCalendarTimeline timeline)
    {
        try
        {
            // A missing or malformed stored time falls back to MinValue, which reads as already
            // expired.
            this.ValidUntilUtc = DateTimeOffset.Parse(timeline.ValidUntilUtc);
        }
        catch (Exception e) when (e is FormatException or ArgumentNullException)
        {
            this.ValidUntilUtc = DateTimeOffset.MinValue;
        }

        // Email is not read from the timeline here, so it keeps whatever value it already had.
        this.AccessToken = timeline.AccessToken;
        // Each stored cache element is cast to a byte to rebuild the byte array.
        this.SerializedTokenCache = timeline.SerializedTokenCache.Select(b => (byte)b).ToArray();
        this.SerializedTokenCacheFormat = timeline.SerializedTokenCacheFormat;
    }
}
