/*
 * Base class for host tests: each test gets a new instance, which captures the console, builds a
 * Host on a fresh temporary database and provides helpers to run lines, run frames until a
 * condition holds and read the stored rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the scene is one static list

// Each test runs its own host on its own database, its console captured
public abstract class HostTest
{
    protected readonly StringWriter console = new StringWriter();
    protected readonly string databasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
    protected readonly Host host;

    protected GameStateInterface State => GameStateInterface.instance;

    protected HostTest()
    {
        // Output and error go to one buffer, so assertions also see what Debug.LogError writes.
        Console.SetOut(console);
        Console.SetError(console);
        host = new Host(databasePath);
    }

    protected void Run(params string[] lines)
    {
        foreach (var line in lines)
        {
            host.Run(line);
            host.Frame();
        }
    }

    protected void FramesUntil(Func<bool> done)
    {
        // Runs frames in steps of 0.05 s for at most 10 seconds; on a timeout it returns without
        // failing, and the assertions that follow report the problem.
        for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end;) host.Run("wait 0.05");
    }

    // The session's rows in the database, as "username|room|topic|round|mod_only|message"
    protected List<string> Rows(string sessionID)
    {
        using var command = new SqliteConnection($"Data Source={databasePath}").CreateCommand();
        command.Connection.Open();
        command.CommandText = $"SELECT username || '|' || room || '|' || topic || '|' || round || '|' || mod_only || '|' || message FROM chat_entries WHERE session_id = '{sessionID}'";
        using var reader = command.ExecuteReader();
        var rows = new List<string>();
        while (reader.Read()) rows.Add(reader.GetString(0));
        return rows;
    }
}
