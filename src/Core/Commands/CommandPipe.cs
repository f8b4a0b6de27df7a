using System.IO.Pipes;
using System.Text;
using System.Text.Json;

namespace QuickByte.Core.Commands;

/// <summary>QuickByte's answer, with the downloads and queues concerned.</summary>
public sealed record CommandResponse(bool Ok, string? Error, List<DownloadInfo> Downloads, List<QueueInfo> Queues);

/// <summary>A download; Status is one of <see cref="CommandLine.Statuses"/>.</summary>
public sealed record DownloadInfo(string Id, string Name, string Link, string? Folder, string? Queue)
{
    public string Status { get; set; } = "active";
}

public sealed record QueueInfo(string Name)
{
    public bool Running { get; set; }
}

/// <summary>The command pipe between qb and QuickByte: one line of JSON each way.</summary>
public static class CommandPipe
{
    /// <summary>The pipe QuickByte listens on.</summary>
    public const string Name = "QuickByte.Commands";

    /// <summary>Sends the request; null when QuickByte does not connect or answer in time.</summary>
    public static async Task<CommandResponse?> SendAsync(CommandRequest request, TimeSpan connectTimeout, TimeSpan replyTimeout)
    {
        await using var pipe = new NamedPipeClientStream(".", Name, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            await pipe.ConnectAsync(connectTimeout, default).ConfigureAwait(false);
            using var reply = new CancellationTokenSource(replyTimeout);
            await pipe.WriteAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(request) + "\n"), reply.Token).ConfigureAwait(false);
            string? line = await new StreamReader(pipe).ReadLineAsync(reply.Token).ConfigureAwait(false);
            return line == null ? null : JsonSerializer.Deserialize<CommandResponse>(line);
        }
        catch (Exception e) when (e is TimeoutException or OperationCanceledException or IOException)
        {
            return null;
        }
    }
}
