// A stand-in for the QuickByte desktop app: it answers qb's pipe from memory, downloads nothing and ignores --minimized.
using System.IO.Pipes;
using System.Text.Json;
using QuickByte.Core.Commands;

var downloads = new List<DownloadInfo>();
var queues = new List<QueueInfo>();

while (true)
{
    await using var pipe = new NamedPipeServerStream(CommandPipe.Name);
    await pipe.WaitForConnectionAsync();
    CommandResponse response;
    try { response = Answer(JsonSerializer.Deserialize<CommandRequest>((await new StreamReader(pipe).ReadLineAsync())!)!); }
    catch (Exception e) { response = new(false, e.Message, new(), queues); }
    try { await new StreamWriter(pipe) { AutoFlush = true }.WriteLineAsync(JsonSerializer.Serialize(response)); }
    catch (IOException) { }
}

CommandResponse Answer(CommandRequest request)
{
    string? target = request.Target;
    QueueInfo? queue = queues.Find(q => q.Name == (request.Queue ?? target));
    List<DownloadInfo> found;
    switch (request.Command)
    {
        case "add":
            if (request.Queue != null && queue == null) queues.Add(queue = new QueueInfo(request.Queue));
            found = request.Links.Select(link => new DownloadInfo(Guid.NewGuid().ToString("N"),
                request.Name ?? Path.GetFileName(new Uri(link).AbsolutePath), link, request.Folder, request.Queue)
                { Status = request.Paused ? "paused" : queue is { Running: false } ? "queued" : "active" }).ToList();
            downloads.AddRange(found);
            break;
        case "pause" or "resume":
            found = downloads.FindAll(d => target == "all" || d.Id.StartsWith(target!));
            if (target != "all" && found.Count != 1)
                throw new InvalidOperationException($"'{target}' fits {found.Count} downloads.");
            found.ForEach(d => d.Status = request.Command == "pause" ? "paused" : "active");
            break;
        case "queue start" or "queue stop":
            if (queue == null) throw new InvalidOperationException($"There is no queue '{target}'.");
            queue.Running = request.Command == "queue start";
            found = downloads.FindAll(d => d.Queue == target);
            found.ForEach(d => d.Status = d.Status is "queued" or "active" ? queue.Running ? "active" : "queued" : d.Status);
            break;
        default:
            found = downloads.FindAll(d => request.Status == "all" || d.Status == request.Status);
            break;
    }
    return new(true, null, found, queues);
}
