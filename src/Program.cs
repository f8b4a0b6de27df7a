using System.Diagnostics;
using System.Text;
using QuickByte.Core.Commands;

namespace QuickByte.Cli;

/// <summary>
/// <para>
/// <c>qb</c> — the command-line front end for QuickByte.
/// </para>
/// <para>
/// It does nothing clever: it reads the command, sends it to QuickByte over the
/// command pipe, and prints the answer. It starts QuickByte itself only for a
/// command that needs it (<see cref="CommandLine.StartsQuickByte"/>).
/// </para>
/// </summary>
internal static class Program
{
    /// <summary>
    /// These values are the exit codes listed in the help text; scripts depend on them, so keep
    /// both in step.
    /// </summary>
    private const int Done = 0;
    private const int Refused = 1;
    private const int Usage = 2;
    private const int NotRunning = 3;

    /// <summary>The app to start when QuickByte is not running.</summary>
    private const string AppExecutable = "QuickByte.exe";

    /// <summary>
    /// How long to wait for an answer. Adding a link has to look it up first, and a slow
    /// server must not make the script look frozen.
    /// </summary>
    private static readonly TimeSpan ReplyTimeout = TimeSpan.FromMinutes(3);

    private static async Task<int> Main(string[] args)
    {
        // Filenames are not ASCII. Do not let the console mangle them.
        Console.OutputEncoding = Encoding.UTF8;

        ParsedCommandLine parsed = CommandLine.Parse(args, Environment.CurrentDirectory);

        if (parsed.ShowHelp)
        {
            Console.WriteLine(Help);
            return Done;
        }

        if (parsed.ShowVersion)
        {
            // Read from the assembly: the native launcher that the process path names does not
            // carry a version on every platform.
            Console.WriteLine("qb " + FileVersionInfo.GetVersionInfo(
                typeof(Program).Assembly.Location).ProductVersion);
            return Done;
        }

        // A parse that yields neither an error nor a request is still a usage failure, so it also
        // returns exit code 2.
        if (parsed.Error != null || parsed.Request == null)
        {
            Console.Error.WriteLine(parsed.Error ?? "Nothing to do.");
            Console.Error.WriteLine("Run 'qb help' for the commands.");
            return Usage;
        }

        CommandRequest request = parsed.Request;

        // The first try uses a 400 ms connect timeout so a status check fails fast when nothing is
        // listening; a null response means no answer, which is the cue to start the app.
        CommandResponse? response = await CommandPipe
            .SendAsync(request, TimeSpan.FromMilliseconds(400), ReplyTimeout)
            .ConfigureAwait(false);

        // Only the commands that work on a human's behalf are allowed to start the app.
        // Asking how things are doing never should.
        if (response == null && CommandLine.StartsQuickByte(request))
        {
            if (!TryStartQuickByte(out string? problem))
            {
                Console.Error.WriteLine(problem);
                return NotRunning;
            }

            // The second try allows 30 seconds to connect because the freshly started app needs
            // time to open its pipe before it can answer.
            response = await CommandPipe
                .SendAsync(request, TimeSpan.FromSeconds(30), ReplyTimeout)
                .ConfigureAwait(false);
        }

        if (response == null)
        {
            Console.Error.WriteLine("QuickByte is not running.");
            return NotRunning;
        }

        string text = CommandFormatter.Format(request, response, parsed.Json);
        if (text.Length > 0) Console.WriteLine(text);

        // In JSON mode the formatted output already carries the answer, so the error is written to
        // stderr only for plain text, keeping JSON output clean.
        if (!response.Ok && !parsed.Json)
        {
            if (response.Error != null) Console.Error.WriteLine(response.Error);
        }

        return response.Ok ? Done : Refused;
    }

    /// <summary>
    /// Starts the QuickByte executable minimized and returns. The caller then asks again.
    /// </summary>
    private static bool TryStartQuickByte(out string? problem)
    {
        problem = null;

        // The app is looked for beside this tool, not on PATH, and its folder is used as the
        // working directory.
        string path = Path.Combine(AppContext.BaseDirectory, AppExecutable);
        if (!File.Exists(path))
        {
            problem = $"QuickByte is not running, and {path} is not there to start.";
            return false;
        }

        try
        {
            var info = new ProcessStartInfo(path)
            {
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.ArgumentList.Add("--minimized");

            // Only launches the app and disposes the handle at once; it does not wait for the app
            // to be ready, since the retried send does that waiting.
            using (Process.Start(info)) { }
            return true;
        }
        catch (Exception e)
        {
            problem = "QuickByte is not running and could not be started: " + e.Message;
            return false;
        }
    }

    private const string Help = """
        qb - control QuickByte from a prompt or a script.

        Usage:
          qb add <url> [<url>...] [options]   Add downloads (QuickByte is started if needed)
              -o, --folder <folder>    Save into this folder (default: as Options says)
              -n, --name <file>        File name, for a single link
              -c, --connections <n>    Connections per download (1-32)
              -q, --queue <name>       Put them in this queue (created if missing) instead of starting them
                  --paused             Add them without starting
                  --checksum <hash>    SHA-256 (or SHA-1/MD5) the file must match
                  --quality <q>        Streaming video: best (default), worst, or part of a label ("720p")
          qb list [--status active|paused|queued|completed|failed|all] [--json]
          qb pause <id|all>                   Pause a download (the first characters of its id are enough)
          qb resume <id|all>
          qb queues [--json]                  List the queues
          qb queue start <name>
          qb queue stop <name>
          qb status [--json]
          qb help | qb --version

        Exit codes: 0 done, 1 QuickByte refused or failed, 2 bad command line, 3 QuickByte not running.
        """;
}
