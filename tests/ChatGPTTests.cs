using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

public class ChatGPTTests : HostTest
{
    /// <summary>
    /// Static, so a single listener serves every test in the class.
    /// </summary>
    private static readonly CompletionServer server = new CompletionServer($"http://127.0.0.1:{FreePort()}/");

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public ChatGPTTests()
    {
        // server.url ends in "/", so adding "v1" forms the base URL to which GetCompletion appends
        // "/chat/completions".
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", server.url + "v1");
        Run("connect alice", "connect bob", "connect mia Mod", "Breakout 2", "MoveUser alice 1", "MoveUser bob 2", "MoveUser mia 1",
            "say alice an old round", "IncrementRound", "say mia Should cars go?", "say alice yes", "say bob no");
    }

    [Fact]
    public void SummarizeTestAnswersTheDodgersQuestionInRoom0()
    {
        Run("SummarizeTest");
        // The reply arrives only after an await resumes in a later frame, so a single frame is not
        // enough.
        FramesUntil(() => State.chatLogHistory.Last().user.username == "ChatGPT 3.5");
        var reply = State.chatLogHistory.Last();
        Assert.Equal(0, reply.room);
        Assert.EndsWith("ending: The Los Angeles Dodgers won the World Series in 2020. Where was it played?", reply.message);
    }

    [Fact]
    public void SummarizeRoomSendsTheRoomsDialogOfThisRound()
    {
        Run("SummarizeRoom 1");
        FramesUntil(() => State.chatLogHistory.Last().user.username == "ChatGPT 3.5");
        var asked = State.chatLogHistory.Single(c => c.message.StartsWith("Asked ChatGPT:"));
        Assert.True(asked.modOnly);
        // Only round 1 of room 1 is sent: alice's round-0 chat and bob's chat in room 2 are
        // missing from the prompt.
        Assert.EndsWith("views: \nmia (mod): Should cars go?\nalice: yes\n", asked.message);
        Assert.Equal((0, "Read 3 lines and 66 words, ending: alice: yes"), (State.chatLogHistory.Last().room, State.chatLogHistory.Last().message));
    }

    [Fact]
    public void PropagateHasEachRoomsObserverHandASummaryToTheNextRoom()
    {
        Run("Propagate");
        FramesUntil(() => State.chatLogHistory.Count(c => c.user.username.StartsWith("Room Observer")) == 2);
        Assert.Contains(State.chatLogHistory, c => c.user.username == "Room Observer 1" && c.room == 2 && c.message.EndsWith("alice: yes"));
        Assert.Contains(State.chatLogHistory, c => c.user.username == "Room Observer 2" && c.room == 1 && c.message.EndsWith("bob: no"));
        FramesUntil(() => State.chatLogHistory.Count(c => c.modOnly) == 8);
        Assert.Equal(8, State.chatLogHistory.Count(c => c.modOnly && c.room == 0));
    }

    [Fact]
    public void AFailedCallIsLoggedAndItsErrorIsTheReply()
    {
        // Nothing listens on a freshly probed port, so the request fails and the error text
        // becomes the reply.
        Environment.SetEnvironmentVariable("OPENAI_BASE_URL", $"http://127.0.0.1:{FreePort()}/v1");
        Run("SummarizeTest");
        FramesUntil(() => State.chatLogHistory.Last().user.username == "ChatGPT 3.5");
        // The same error text appears both in the logged line and as the chat reply.
        Assert.Contains("ChatGPT call failed: " + State.chatLogHistory.Last().message, console.ToString());
    }
}
