/*
 * Gets Microsoft Graph tokens through MSAL, either by interactive sign-in or silently from a
 * previously serialized token cache. RefreshTokenSilentlyAsync copies the cache bytes from the
 * shared Office365Credentials into a field. The before-access hook deserializes them into each new
 * MSAL client, and the after-access hook re-serializes the cache whenever MSAL changes it. Each
 * successful path then passes the token and the current bytes back through SetGlobalCredentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Logging;
using Microsoft.Identity.Client;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class AuthenticationConstants
{
    public const string ClientId = "YOUR_CLIENT_ID";
    public const string ReplyUri = "http://localhost";
    /// <summary>
    /// Delegated permissions requested for every token, both interactive and silent.
    /// </summary>
    public static string[] GraphScopes = ["User.Read", "Calendars.Read", "Calendars.Read.Shared", "profile"];
}

public class Office365Authentication
{
    private readonly Office365Credentials _globalCredentials;
    private byte[]? _serializedTokenCache;
    private const string SerializedTokenCacheFormat = "MsalV3";

    public Office365Authentication(Office365Credentials globalCredentials)
    {
        _globalCredentials = globalCredentials;
    }

    /// <summary>
    /// Tries MsalV3 first and falls back to the ADAL v3 format. Both failures are only logged, so
    /// MSAL continues with whatever cache it has.
    /// </summary>
    private void BeforeAccessNotification(TokenCacheNotificationArgs args)
    {
        if (_serializedTokenCache != null)
        {
            try
            {
                args.TokenCache.DeserializeMsalV3(_serializedTokenCache, false);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
                try
                {
                    args.TokenCache.DeserializeAdalV3(_serializedTokenCache); // this should handle legacy version of serialization
                }
                catch (Exception e2)
                {
                    ApplicationLog.WriteError(e2);
                }
            }
        }
    }

    /// <summary>
    /// The field changes only when MSAL reports a modification, so a plain read keeps the bytes
    /// loaded earlier.
    /// </summary>
    private void AfterAccessNotification(TokenCacheNotificationArgs args)
    {
        if (args.HasStateChanged)
        {
            _serializedTokenCache = args.TokenCache.SerializeMsalV3();
        }
    }

    public async Task AuthenticateAsync(CancellationToken cancellationToken)
    {
        // The authority accepts both work or school and personal Microsoft accounts.
        var clientApp = PublicClientApplicationBuilder
            .Create(AuthenticationConstants.ClientId)
            .WithAuthority(AadAuthorityAudience.AzureAdAndPersonalMicrosoftAccount, true)
            .WithRedirectUri(AuthenticationConstants.ReplyUri)
            .Build();

        clientApp.UserTokenCache.SetAfterAccess(AfterAccessNotification);

        var auth = await clientApp
            .AcquireTokenInteractive(AuthenticationConstants.GraphScopes)
            .ExecuteAsync(cancellationToken);

        // Passes the field, which the after-access hook may have updated during ExecuteAsync.
        _globalCredentials.SetGlobalCredentials(auth, _serializedTokenCache, SerializedTokenCacheFormat);
    }

    /// <summary>
    /// A true shouldAuthenticate skips straight to interactive sign-in. A silent failure that needs
    /// the user also falls back to it, and any other error is logged and rethrown.
    /// </summary>
    public async Task RefreshTokenSilentlyAsync(bool shouldAuthenticate, CancellationToken cancellationToken)
    {
        try
        {
            // Reloaded on every call so this singleton starts from the latest stored cache, not
            // from bytes it kept earlier.
            _serializedTokenCache = _globalCredentials.SerializedTokenCache;

            if (shouldAuthenticate)
            {
                await AuthenticateAsync(cancellationToken).ConfigureAwait(false);

                return;
            }

            var clientApp = PublicClientApplicationBuilder
                .Create(AuthenticationConstants.ClientId)
                .WithRedirectUri(AuthenticationConstants.ReplyUri)
                .Build();

            clientApp.UserTokenCache.SetBeforeAccess(BeforeAccessNotification);

            // Reading accounts goes through the cache, which triggers the before-access hook and
            // loads the stored bytes.
            IEnumerable<IAccount> accounts = await clientApp.GetAccountsAsync().ConfigureAwait(false);

            clientApp.UserTokenCache.SetAfterAccess(AfterAccessNotification);

            // With an empty cache, FirstOrDefault returns null and MSAL cannot choose a user. That
            // ends in MsalUiRequiredException and an interactive sign-in.
            var auth = await clientApp.AcquireTokenSilent(AuthenticationConstants.GraphScopes, accounts.FirstOrDefault())
                .ExecuteAsync(cancellationToken);

            _globalCredentials.SetGlobalCredentials(auth, _serializedTokenCache, SerializedTokenCacheFormat);
        }
        catch (MsalUiRequiredException)
        {
            // Something went wrong with silent authentication, likely the user needs to re-interact with the UI Web View
            await AuthenticateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
            throw;
        }
    }
}
