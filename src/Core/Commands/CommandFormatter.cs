/*
 * Turns a response into what qb prints: the serialized response when json is set, an empty string
 * when the response is refused, and otherwise text lines chosen by the request's command, joined
 * with the platform newline.
 */
using System.Text.Json;

namespace QuickByte.Core.Commands;

/// <summary>Turns QuickByte's answer into what qb prints.</summary>
public static class CommandFormatter
{
    /// <summary>JSON; else nothing when refused (Program prints the error), lines when done.</summary>
    public static string Format(CommandRequest request, CommandResponse response, bool json)
    {
        if (json) return JsonSerializer.Serialize(response);
        if (!response.Ok) return "";
        var downloads = response.Downloads;
        // Any other command, such as list, add, pause or resume, gives one line per returned
        // download; the id is cut to its first eight characters, so ids must be at least that
        // long.
        IEnumerable<string> lines = request.Command switch
        {
            "queues" => response.Queues.Select(q =>
                $"{q.Name}  {(q.Running ? "running" : "stopped")}  {downloads.Count(d => d.Queue == q.Name)} downloads"),
            "queue start" => new[] { $"Queue '{request.Target}' started." },
            "queue stop" => new[] { $"Queue '{request.Target}' stopped." },
            "status" => new[]
            {
                $"{downloads.Count} downloads: "
                + string.Join(", ", CommandLine.Statuses.Select(s => $"{downloads.Count(d => d.Status == s)} {s}"))
                + $"; {response.Queues.Count} queues, {response.Queues.Count(q => q.Running)} running",
            },
            _ => downloads.Select(d => $"{d.Id[..8]}  {d.Status,-9}  {d.Name}"),
        };
        return string.Join(Environment.NewLine, lines);
    }
}
