/*
 * Fetches calendar entries from an Exchange Web Services endpoint for one account and date range.
 * The public method builds an HTTPS binding with Basic authentication, points it at the
 * EWS_ADDRESS variable or the Office 365 address, and sets the credentials on a client that is
 * disposed when it returns. It then passes a calendar view capped at 200 entries to the private
 * overload. That overload sends one FindItem request for the calendar folder, throws if the first
 * response message is not a success, and returns the found items.
 */
#pragma warning disable CS1591, CS0108, CS8019, CS1573, CS1712, CS3016, CA1050, CA1707, CA1708, CA1720, CA1721, CA1801, CA1816, CA1822, CA1825, CA1859, CA1861, CA2211, CA2213, CA5394, SYSLIB1054
namespace ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Exchange365WS;

public class ExchangeCalendarService
{
    public static IEnumerable<CalendarItemType> GetCalendarItems(string username, string password, DateTime from, DateTime to)
    {
        // EWS_ADDRESS points the client at another server, such as one on this machine.
        var url = Environment.GetEnvironmentVariable("EWS_ADDRESS") ?? "https://outlook.office365.com/EWS/Exchange.asmx";

        // Transport mode sends the request over HTTPS, so the endpoint address must use https;
        // Basic sends the username and password with each call.
        var binding = new BasicHttpBinding {
            Security = {
                Mode = BasicHttpSecurityMode.Transport,
                Transport = {
                    ClientCredentialType = HttpClientCredentialType.Basic
                }
            }
        };

        var endpointAddress = new EndpointAddress(new Uri(url));

        using var service = new ExchangeServicePortTypeClient(binding, endpointAddress);
        service.ClientCredentials.UserName.UserName = username;
        service.ClientCredentials.UserName.Password = password;

        // MaxEntriesReturnedSpecified must be true, or the 200-entry limit is left out of the
        // request.
        var calendarView = new CalendarViewType() {
            StartDate = from,
            EndDate = to,
            MaxEntriesReturned = 200,
            MaxEntriesReturnedSpecified = true,

        };

        return GetCalendarItems(service, calendarView);
    }

    private static IEnumerable<CalendarItemType> GetCalendarItems(ExchangeServicePortTypeClient service, CalendarViewType calendarView)
    {
        FindItemType? itemParameters;
        var request = new FindItemType();

        ItemResponseShapeType? itemShape;

        itemParameters = request;

        itemParameters.Traversal = ItemQueryTraversalType.Shallow;

        itemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.AllProperties };
        itemParameters.ItemShape = itemShape;

        // The calendar folder is named by a distinguished ID, not a folder ID.
        itemParameters.ParentFolderIds = new DistinguishedFolderIdType[] { new DistinguishedFolderIdType { } };

        ((DistinguishedFolderIdType)itemParameters.ParentFolderIds[0]).Id = DistinguishedFolderIdNameType.calendar;

        itemParameters.Item = calendarView;

        // Times in the response are given to whole seconds; the other header arguments stay unset.
        var responseList = service.FindItem(new FindItemRequest(null, null, null, null, DateTimePrecisionType.Seconds, null, itemParameters));

        // One folder is queried, so only the first response message is checked.
        if (responseList.FindItemResponse1.ResponseMessages.Items[0].ResponseClass != ResponseClassType.Success) {
            throw new Exception($"Exchange error: {responseList.FindItemResponse1.ResponseMessages.Items[0].ResponseCode} - {responseList.FindItemResponse1.ResponseMessages.Items[0].MessageText}");
        }

        var items = (ArrayOfRealItemsType)((FindItemResponseMessageType)responseList.FindItemResponse1.ResponseMessages.Items[0]).RootFolder.Item;

        // When the range has no entries, Items is null and an empty list is returned.
        if (items.Items == null) {
            return new List<CalendarItemType>() { };
        }

        return items.Items.Cast<CalendarItemType>();
    }
}
