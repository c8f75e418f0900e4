/*
 * Writes chat entries to a SQLite file at databasePath, with one row per entry tagged by session
 * ID. Start creates the table, so it has to run before either write method; each call opens its
 * own connection and disposes it at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using UnityEngine;

public class DatabaseAccessor : MonoBehaviour
{
    public string databasePath = "hyperchat.db";

    private void Start()
    {
        using var connection = Open();
        Execute(connection, "CREATE TABLE IF NOT EXISTS chat_entries (session_id TEXT, room INTEGER, topic INTEGER, round INTEGER, timestamp REAL, username TEXT, user_type TEXT, mod_only INTEGER, message TEXT)");
    }

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection($"Data Source={databasePath}");
        connection.Open();
        return connection;
    }

    private static void Execute(SqliteConnection connection, string sql, params object[] values)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
        {
            // The parameters are named $0, $1 and so on, matching the placeholders by position; a
            // null value is bound as DBNull, so it is stored as SQL NULL.
            command.Parameters.AddWithValue($"${i}", values[i] ?? System.DBNull.Value);
        }
        command.ExecuteNonQuery();
    }

    private static void Insert(SqliteConnection connection, ChatEntry c, string sessionID)
    {
        // The INSERT names no columns, so the values must follow the column order of the CREATE
        // TABLE; modOnly is stored as 0 or 1.
        Execute(connection, "INSERT INTO chat_entries VALUES ($0, $1, $2, $3, $4, $5, $6, $7, $8)",
            sessionID, c.room, c.topic, c.round, c.timestamp, c.user.username, c.user.userType.ToString(), c.modOnly, c.message);
    }

    // Stores the newest chat entry under the current session
    public void LogNewData()
    {
        using var connection = Open();
        // Stores only the last history entry, so one call is needed after each entry is added, or
        // entries are left out.
        Insert(connection, GameStateInterface.instance.chatLogHistory.Last(), GameStateInterface.instance.sessionID);
    }

    // Replaces the session's rows with the entries given
    public void UploadGameState(List<ChatEntry> entries, string sessionID)
    {
        using var connection = Open();
        // Inside one transaction the delete and the inserts commit together; if an insert throws,
        // the connection is disposed without COMMIT.
        Execute(connection, "BEGIN");
        Execute(connection, "DELETE FROM chat_entries WHERE session_id = $0", sessionID);
        foreach (var c in entries)
        {
            Insert(connection, c, sessionID);
        }
        Execute(connection, "COMMIT");
    }
}
