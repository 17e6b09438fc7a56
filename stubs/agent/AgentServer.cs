// Stand-in for the management agent, the service that commands the managed systems (a host these
// machines lack). It listens where the API reaches the agent, http://localhost:8080, answers each
// command from the request and keeps the state of each system it was asked about. Systems are the
// names that resolve to this machine (localhost, 127.0.0.x); any other name is unreachable.
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Stubs.Agent;

public static class AgentServer
{
    public static void Main() => Build("http://localhost:8080").Run();

    public static WebApplication Build(string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        app.MapPost("/command", async (HttpRequest request) => Reply(Command(JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync()))));
        Alerts.Map(app);
        LogEntries.Map(app);
        app.MapPost("/ilo/{mode}", async (HttpRequest request, string mode) => ManagementController.Run(request.Host.Host, mode, await new StreamReader(request.Body).ReadToEndAsync()));
        return app;
    }

    /// <summary>
    /// Runs the command of a request document on its system: each command is the method of
    /// Commands that has its name.
    /// </summary>
    public static JObject Command(JObject request)
    {
        string command = (string?)request["Command"] ?? "";
        var handler = typeof(Commands).GetMethod(command, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
        if (handler == null)
        {
            return Commands.Error(-1, "Unknown command: " + command);
        }
        var system = ManagedSystem.Find((string?)request["SystemName"]);
        if (system == null)
        {
            return Commands.Error(-1, "Host is unreachable: " + request["SystemName"]);
        }
        lock (system)
        {
            return (JObject)handler.Invoke(null, new object[] { request, system })!;
        }
    }

    public static IResult Reply(JObject reply) => Results.Text(reply.ToString(), "application/json");
}

public static partial class Commands
{
    /// <summary>The error document of the agent's transport, as the API's REST host writes it.</summary>
    public static JObject Error(int code, string message) => new JObject { ["error"] = new JObject { ["ErrorCode"] = code, ["ErrorMessage"] = message } };
}
