/*
 * Parses qb's arguments into a ParsedCommandLine holding help, version, an error or a
 * CommandRequest with the json flag. Parse checks the command word first, then walks the rest,
 * setting options on the request and collecting bare words, and then checks the word count for the
 * command. The first problem found ends parsing with an error. StartsQuickByte then sorts parsed
 * requests by whether they act or only ask.
 */
namespace QuickByte.Core.Commands;

/// <summary>What qb was asked: help, the version, a request, or an error.</summary>
public sealed record ParsedCommandLine(
    bool ShowHelp = false, bool ShowVersion = false, bool Json = false, string? Error = null, CommandRequest? Request = null);

/// <summary>A command for QuickByte; Target is the id (or all) or the queue's name.</summary>
public sealed class CommandRequest
{
    public string Command { get; set; } = "";
    public List<string> Links { get; set; } = new();
    public string? Target { get; set; }
    public string? Folder { get; set; }
    public string? Name { get; set; }
    public int? Connections { get; set; }
    public string? Queue { get; set; }
    public bool Paused { get; set; }
    public string? Checksum { get; set; }
    public string? Quality { get; set; }
    public string Status { get; set; } = "all";
}

/// <summary>Reads qb's command line as its help text says.</summary>
public static class CommandLine
{
    /// <summary>
    /// This order sets the order of the counts in the status summary; list's --status takes these
    /// values or all.
    /// </summary>
    public static readonly string[] Statuses = { "active", "paused", "queued", "completed", "failed" };

    private static readonly string[] AddOptions = { "-o", "--folder", "-n", "--name", "-c", "--connections", "-q", "--queue", "--checksum", "--quality" };

    public static ParsedCommandLine Parse(string[] args, string currentDirectory)
    {
        if (args.Length == 0) return new();
        string command = args[0];
        if (command is "help" or "-h" or "--help") return new(ShowHelp: true);
        if (command == "--version") return new(ShowVersion: true);
        if (command is not ("add" or "list" or "pause" or "resume" or "queues" or "queue" or "status"))
            return Fail($"Unknown command '{command}'.");
        bool queue = command == "queue";
        if (queue && (args.Length < 2 || args[1] is not ("start" or "stop"))) return Fail("queue is followed by start or stop.");

        // The queue subcommand is folded into the command, e.g. "queue start", which the formatter
        // and StartsQuickByte match on.
        var request = new CommandRequest { Command = queue ? "queue " + args[1] : command };
        var words = new List<string>();
        bool json = false;
        for (int i = queue ? 2 : 1; i < args.Length; i++)
        {
            string arg = args[i];
            // Anything not starting with '-' is a link or target wherever it stands, e.g. "pause
            // abc --json" collects the word abc.
            if (!arg.StartsWith('-')) words.Add(arg);
            else if (arg == "--json") json = true;
            else if (command == "add" && arg == "--paused") request.Paused = true;
            else if (!(command == "add" ? AddOptions.Contains(arg) : command == "list" && arg == "--status")) return Fail($"Unknown option '{arg}'.");
            else if (++i == args.Length) return Fail($"{arg} needs a value.");
            else if (arg is "-o" or "--folder") request.Folder = Path.GetFullPath(args[i], currentDirectory);
            else if (arg is "-n" or "--name") request.Name = args[i];
            else if (arg is "-q" or "--queue") request.Queue = args[i];
            else if (arg == "--checksum") request.Checksum = args[i];
            else if (arg == "--quality") request.Quality = args[i];
            else if (arg == "--status" && (args[i] == "all" || Statuses.Contains(args[i]))) request.Status = args[i];
            else if (arg == "--status") return Fail("--status takes active, paused, queued, completed, failed or all.");
            else if (int.TryParse(args[i], out int connections) && connections is >= 1 and <= 32) request.Connections = connections;
            else return Fail("--connections takes a whole number from 1 to 32.");
        }

        if (command == "add" && words.Count == 0) return Fail("add needs a link.");
        if (request.Name != null && words.Count > 1) return Fail("--name is for a single link.");
        // "pause" with no id or "resume a b" fails; list, queues and status accept any words and
        // keep only the first as Target, or null when there are none.
        if (command is "pause" or "resume" or "queue" && words.Count != 1) return Fail($"{request.Command} takes one id or name.");
        if (command == "add") request.Links = words;
        else request.Target = words.FirstOrDefault();
        return new(Json: json, Request: request);
    }

    /// <summary>True for the commands that act for the user; those that only ask never start QuickByte.</summary>
    public static bool StartsQuickByte(CommandRequest request) =>
        request.Command is "add" or "pause" or "resume" or "queue start" or "queue stop";

    private static ParsedCommandLine Fail(string error) => new(Error: error);
}
