// Part of the management agent stand-in: the alert filter collections of a system and the
// subscriptions made to them. The API calls these routes on the agent's own address, so the system
// is the host the request was sent to.
using Newtonsoft.Json.Linq;

namespace Stubs.Agent;

public partial class ManagedSystem
{
    /// <summary>The alert filter collections every system offers, by instance number.</summary>
    public static readonly Dictionary<int, string> FilterCollections = new()
    {
        [1] = "Power Alerts", [2] = "Temperature Alerts", [3] = "Fan Alerts", [4] = "Processor Alerts",
    };

    /// <summary>The subscriptions made: the filter collection and where its alerts go.</summary>
    public List<(int InstanceNumber, string Destination)> Subscriptions { get; } = new();
}

public static class Alerts
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/CollectionFilters", (HttpRequest request) => OnSystem(request, system => Commands.Members(ManagedSystem.FilterCollections.Keys.Select(Filter))));
        app.MapGet("/CollectionSubscriptions", (HttpRequest request) => OnSystem(request, system => Commands.Members(system.Subscriptions.Select(s => Subscription(s.InstanceNumber, s.Destination)))));
        app.MapPost("/CollectionSubscriptionSubscribe", async (HttpRequest request) => Change(request, JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync()), true));
        app.MapPost("/CollectionSubscriptionUnsubscribe", async (HttpRequest request) => Change(request, JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync()), false));
    }

    private static JObject Filter(int instance) => new JObject
    {
        ["CollectionName"] = ManagedSystem.FilterCollections[instance],
        ["InstanceID"] = "FilterCollection:" + instance,
        ["InstanceNumber"] = instance,
    };

    private static JObject Subscription(int instance, string destination) => new JObject
    {
        ["Destination"] = destination,
        ["FilterName"] = ManagedSystem.FilterCollections[instance],
        ["Name"] = "FilterCollection:" + instance,
        ["InstanceNumber"] = instance,
    };

    /// <summary>
    /// Subscribes a destination to a filter collection (again is no change) or ends its
    /// subscription; an unknown collection or a subscription that does not exist is refused.
    /// </summary>
    private static IResult Change(HttpRequest request, JObject body, bool subscribe)
    {
        int instance = (int?)body["InstanceNumber"] ?? 0;
        string destination = (string?)body["Destination"] ?? "";
        return OnSystem(request, system =>
        {
            var subscription = (instance, destination);
            if (!ManagedSystem.FilterCollections.ContainsKey(instance) || (!subscribe && !system.Subscriptions.Contains(subscription)))
            {
                return null;
            }
            system.Subscriptions.Remove(subscription);
            if (subscribe)
            {
                system.Subscriptions.Add(subscription);
            }
            return Subscription(instance, destination);
        });
    }

    /// <summary>The reply of the system the request was sent to; a refusal (null) is answered 404.</summary>
    private static IResult OnSystem(HttpRequest request, Func<ManagedSystem, JObject?> reply)
    {
        var system = ManagedSystem.Find(request.Host.Host);
        if (system == null)
        {
            return Results.Text(Commands.Error(-1, "Host is unreachable: " + request.Host.Host).ToString(), "application/json", statusCode: 404);
        }
        lock (system)
        {
            var answer = reply(system);
            return answer == null ? Results.Text(Commands.Error(-1, "No such filter collection or subscription").ToString(), "application/json", statusCode: 404) : AgentServer.Reply(answer);
        }
    }
}
