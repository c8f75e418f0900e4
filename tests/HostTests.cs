/*
 * Drives the host with command lines and checks the game state, each client's view, the console
 * output and the database rows, running a frame after each line as the host program does.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HostTests : HostTest
{
    private Player PlayerOf(string username) => GameObject.Find($"Player {username}").GetComponent<Player>();

    [Fact]
    public void StartSetsUpTheSessionAndFramesKeepItCurrent()
    {
        Assert.NotNull(State.sessionID);
        Assert.Equal((0, 0), (State.round, State.topic));
        Assert.Equal("Global Observer", State.userLookup[-1000].username);
        // The timer starts at 90 seconds, and the range allows for the time that passed since
        // Start.
        Assert.InRange(State.secondsLeft, 89, 90);
        Run("connect alice");
        Assert.Same(PlayerOf("alice"), State.players.Single());
        State.AddChatEntryAsync(new ChatEntry("queued", State.systemUser, 0));
        // The entry is not in the history yet; it appears only after host.Frame runs.
        Assert.Empty(State.chatLogHistory);
        host.Frame();
        Assert.Equal("queued", State.chatLogHistory.Single().message);
    }

    [Fact]
    public void AClientJoinsWithItsIdAndTheChatSoFarThenLeaves()
    {
        Run("connect alice", "say alice hi", "connect bob Mod");
        var bob = PlayerOf("bob");
        // Bob is the second connection, so his ID is 2.
        Assert.Equal(2, bob.id);
        Assert.Equal(new User("bob", Color.blue, UserType.Mod), State.userLookup[2]);
        // A client joining later still gets the chat that was sent before it joined.
        Assert.Equal("alice: hi", bob.chatLog.Single().ToString());
        Run("disconnect alice");
        Assert.False(State.userLookup.ContainsKey(1));
        Assert.Contains("bob joined the chat", console.ToString());
        Assert.Contains("alice left the chat", console.ToString());
    }

    [Fact]
    public void UserSettingsChangeForKnownUsersOnly()
    {
        Run("connect alice", "MoveUser alice 2", "UpdateUserTyping 1 true", "MoveUser zed 3");
        Assert.Equal((2, true), (State.userLookup[1].room, State.userLookup[1].isTyping));
        Assert.Contains("User not found: zed", console.ToString());
        // Moving an unknown user changes nobody's room.
        Assert.DoesNotContain(State.userLookup.Values, u => u.room == 3);
    }

    [Fact]
    public void AChatLandsInHistoryDatabaseAndClientLog()
    {
        Run("connect alice", "say alice hello");
        var entry = State.chatLogHistory.Single();
        Assert.InRange(entry.timestamp, Time.time - 1, Time.time);
        Assert.Same(entry, State.chatLog.Single());
        // Row format is username|room|topic|round|mod_only|message, with a false mod_only stored
        // as 0.
        Assert.Equal(new[] { "alice|0|0|0|0|hello" }, Rows(State.sessionID));
    }

    [Fact]
    public void TheClientChatLogDropsTheOldestHundredOverAThousand()
    {
        // Entries "0" to "1000" make 1001; going over 1000 drops the oldest 100, which leaves 901
        // entries starting at "100".
        for (int i = 0; i <= 1000; i++) State.RpcAddChatEntry(new ChatEntry($"{i}", State.systemUser, 0));
        Assert.Equal(901, State.chatLog.Count);
        Assert.Equal("100", State.chatLog[0].message);
    }

    [Fact]
    public void BreakoutSpreadsParticipantsEvenlyAndEndBreakoutBringsThemBack()
    {
        Run("connect a", "connect b", "connect c", "connect d", "connect mia Mod", "Breakout 2");
        Assert.Equal(new[] { 0, 1, 2 }, State.rooms);
        var participants = State.userLookup.Values.Where(u => u.userType == UserType.Standard).ToList();
        // The four participants split 2 and 2, the moderator with ID 5 stays in the lobby, and the
        // negative key -1002 sits in room 2.
        Assert.Equal((2, 2), (participants.Count(u => u.room == 1), participants.Count(u => u.room == 2)));
        Assert.Equal(0, State.userLookup[5].room);
        Assert.Equal(2, State.userLookup[-1002].room);
        var a = PlayerOf("a");
        Assert.Equal($"System: Welcome to Chat Room {a.user.room}", a.chatLog.Single().ToString());
        Run("EndBreakout");
        Assert.Equal(new[] { 0 }, State.rooms);
        Assert.All(State.userLookup.Values, u => Assert.Equal(0, u.room));
        Assert.Equal(0, a.user.room);
    }

    [Fact]
    public void BreakoutRefusesFewerThanOneRoom()
    {
        Run("Breakout 2", "Breakout 0");
        // "Breakout 0" is refused, so the three rooms made by "Breakout 2" (0, 1 and 2) remain.
        Assert.Equal(3, State.rooms.Count);
        Assert.Contains("Num Rooms allocated is less than 1", console.ToString());
    }

    [Fact]
    public void AddedRoomsGetMessagesToAllRoomsAndTheListIsForModeratorsOnly()
    {
        Run("connect alice", "connect mia Mod", "CmdAddRooms 1", "SendToAllRooms Five minutes left", "ListRooms", "EndBreakout");
        // CmdAddRooms 1 adds room 1, so the message goes to both the lobby and room 1.
        Assert.Equal(new[] { 0, 1 }, State.chatLogHistory.Where(c => c.message == "Five minutes left").Select(c => c.room));
        var list = "ROOMS LIST:\n -> Room 0 | 3 users | 1 messages | 1 recent messages\n -> Room 1 | 0 users | 1 messages | 1 recent messages";
        Assert.Equal("System: " + list, PlayerOf("mia").chatLog.Last().ToString());
        // The room list reaches the moderator's view but not the participant's.
        Assert.DoesNotContain(PlayerOf("alice").chatLog, c => c.message == list);
    }

    [Fact]
    public void LaterChatsCarryTheNewTopicAndRoundAndTitleAndTimerChange()
    {
        Run("connect alice", "IncrementTopic", "IncrementRound", "SetQuestionTitle Should the city ban cars?", "SetTimer 30", "say alice no");
        Assert.Equal((1, 1), (State.chatLogHistory.Single().topic, State.chatLogHistory.Single().round));
        Assert.Equal("Should the city ban cars?", State.title);
        Assert.InRange(State.secondsLeft, 29, 30);
    }

    [Fact]
    public void TheSharedPageReachesTheIFrameControllerOnTheNextFrame()
    {
        host.Run("LoadIFrame https://example.org/poll Open");
        // The new settings do not reach the controller until the next Frame.
        Assert.Null(IFrameController.instance.settings.url);
        host.Frame();
        Assert.Equal(new IFrameSettings("https://example.org/poll", IFrameMode.Open), IFrameController.instance.settings);
        Run("CloseIFrame");
        // Closing changes only the mode and keeps the url.
        Assert.Equal(new IFrameSettings("https://example.org/poll", IFrameMode.Closed), IFrameController.instance.settings);
    }

    [Fact]
    public void ResetStoresTheSessionAndStartsANewOne()
    {
        Run("connect alice", "Breakout 1", "IncrementRound", "say alice hi");
        var session = State.sessionID;
        Run("ResetServer");
        // The old session's rows are the welcome message in room 1 and alice's round-1 chat; after
        // that the history is emptied, users go back to the lobby, and round and topic restart at
        // 0 under a new session ID.
        Assert.Equal(new[] { "System|1|0|0|0|Welcome to Chat Room 1", "alice|1|0|1|0|hi" }, Rows(session));
        Assert.Empty(State.chatLogHistory);
        Assert.Empty(State.chatLog);
        Assert.Equal(new[] { 0 }, State.rooms);
        Assert.Equal(0, State.userLookup[1].room);
        Assert.NotEqual(session, State.sessionID);
        Assert.Equal((0, 0), (State.round, State.topic));
    }
}
