/*
 * Tests the tracker's client code against an in-process server: resizing the first-launch picture,
 * room broadcasts of item checks through the SignalR hub client, how the hub and REST clients
 * behave when calls fail, and the socket client's leave and connection-loss events.
 * StartServerAsync starts a fresh server for each server test. Within bounds every awaited event,
 * so a missed broadcast fails the test instead of hanging it.
 */
using GameItemTracker.Classes;
using GameItemTracker.Properties;
using GameItemTracker.ViewModels;
using Microsoft.AspNetCore.Builder;
using SkiaSharp;
using Xunit;

namespace GameItemTracker.Tests;

public class TrackerTests
{
    /// <summary>
    /// Starts the server stand-in in this process on a free loopback port.
    /// </summary>
    private static async Task<(WebApplication App, string Address)> StartServerAsync()
    {
        // Port 0 lets the operating system pick a free port, and app.Urls holds the real bound
        // address once StartAsync has finished.
        var app = GameServerStub.Server.Create(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        return (app, app.Urls.First());
    }

    /// <summary>
    /// WaitAsync throws a TimeoutException if the event has not arrived within ten seconds.
    /// </summary>
    private static async Task<T> Within<T>(TaskCompletionSource<T> source) =>
        await source.Task.WaitAsync(TimeSpan.FromSeconds(10));

    [Fact]
    public void FirstLaunchPictureIsAJpeg110WideWithTheRatioKept()
    {
        using var bitmap = new SKBitmap(400, 300);
        using var png = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);

        var resized = new FirstLaunchViewModel().ResizeImage(png.ToArray(), 110);

        using var codec = SKCodec.Create(new MemoryStream(resized));
        Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
        Assert.Equal(110, codec.Info.Width);
        // Keeping the ratio gives a height of 300 × 110 / 400 = 82.5, and the test expects this to
        // come out as 82.
        Assert.Equal(82, codec.Info.Height);
    }

    [Fact]
    public async Task ChecksAndUnchecksInARoomReachEveryPlayerTheSenderToo()
    {
        var (app, address) = await StartServerAsync();
        await using var _ = app;
        var a = new GITSignalRHub(address);
        var b = new GITSignalRHub(address);
        await a.ConnectAsync("A");
        // The test then checks that the hub still reports itself connected after a repeated
        // connect with the same name.
        await a.ConnectAsync("A");
        await b.ConnectAsync("B");
        Assert.True(a.IsHubConnected && b.IsHubConnected);
        await a.ConnectToRoomHub("room");
        await b.ConnectToRoomHub("room");

        var aChecks = new TaskCompletionSource<GITSignalRHub.CheckItemEventArgs>();
        var bChecks = new TaskCompletionSource<GITSignalRHub.CheckItemEventArgs>();
        // The handlers are attached before the call so the broadcast cannot be missed, and
        // TrySetResult ignores any later events instead of throwing.
        a.OnCheckItemRecieved += (s, e) => aChecks.TrySetResult(e);
        b.OnCheckItemRecieved += (s, e) => bChecks.TrySetResult(e);
        await a.CheckItemAsync("room", "A", "item1");
        // Both results are awaited, so the sending client must get its own check back as well as
        // the other player.
        foreach (var check in new[] { await Within(aChecks), await Within(bChecks) })
        {
            Assert.Equal(("A", "item1"), (check.PlayerId, check.ItemId));
        }

        var aUnchecks = new TaskCompletionSource<GITSignalRHub.UncheckItemEventArgs>();
        var bUnchecks = new TaskCompletionSource<GITSignalRHub.UncheckItemEventArgs>();
        a.OnUncheckItemRecieved += (s, e) => aUnchecks.TrySetResult(e);
        b.OnUncheckItemRecieved += (s, e) => bUnchecks.TrySetResult(e);
        await a.UncheckItemAsync("room", "A", "item1");
        foreach (var uncheck in new[] { await Within(aUnchecks), await Within(bUnchecks) })
        {
            Assert.Equal(("A", "item1"), (uncheck.PlayerId, uncheck.ItemId));
        }
    }

    [Fact]
    public async Task FailedCallsLeaveTheHubDisconnectedAndAnswerNoSuccess()
    {
        var (app, address) = await StartServerAsync();
        await using (app)
        {
            // A wrong connect number is refused by the server.
            Assert.False((await new RestClient(address).JoinRoomAsync("000000", "A")).IsSuccess);
        }

        // With the server gone, nothing throws: the retry loop and the pages rely on it.
        var hub = new GITSignalRHub(address);
        // The server has already stopped here, so this call must return without throwing.
        await hub.ConnectAsync("A");
        Assert.False(hub.IsHubConnected);
        Assert.False((await new RestClient(address).JoinRoomAsync("000000", "A")).IsSuccess);
    }

    [Fact]
    public async Task SocketClientTellsWhoLeftAndSeesTheServerGo()
    {
        var (app, address) = await StartServerAsync();
        await using var _ = app;
        // SocketClient takes its server address from this shared setting, so it is set before
        // either client is created.
        Settings.Default.ServerAddress = address;
        var a = new SocketClient();
        var b = new SocketClient();
        // Both players join the same room number, so b hears when a leaves.
        await a.InitAsync("A", "123456").WaitAsync(TimeSpan.FromSeconds(10));
        await b.InitAsync("B", "123456").WaitAsync(TimeSpan.FromSeconds(10));
        var disconnected = new TaskCompletionSource<string>();
        b.PlayerDisconnectedEvent += (s, e) => disconnected.TrySetResult(e.PlayerId);

        await a.DisconnectAsync();

        Assert.Equal("A", await Within(disconnected));

        // The server goes away without a close: b's receive fails, and b tells its caller.
        var lost = new TaskCompletionSource<System.Net.WebSockets.WebSocketState>();
        b.ConnectionChangedEvent += (s, e) => lost.TrySetResult(e.State);
        // An already-cancelled token makes StopAsync skip the graceful shutdown, so the socket
        // drops without a close handshake.
        await app.StopAsync(new CancellationToken(true));
        // Any state other than Open passes.
        Assert.NotEqual(System.Net.WebSockets.WebSocketState.Open, await Within(lost));
    }
}
