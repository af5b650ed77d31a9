/*
 * Checks how ApiClient turns responses into outcomes, using a recording handler or a stub
 * HttpMessageHandler in place of the network. A success:false envelope or an error status becomes
 * a failure carrying the message, status and code. A 426 raises UpdateRequiredSignal and stops
 * later calls from going out. A body that stalls after the headers ends in the timeout message.
 * LogUploader sends the queued warnings despite a broken line in its queue file.
 */
using System.Net;
using System.IO.Pipelines;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Logging;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.Tests;

public class ApiClientTests
{
    /// <summary>
    /// Builds a client with the key and a fresh AuthTokenStore, whose requests go to the given
    /// recording handler instead of a socket.
    /// </summary>
    private static ApiClient Client(RecordingServer server) =>
        new(new Uri("http://localhost:5156/"), "key", new AuthTokenStore(), server);

    [Fact]
    public async Task A_false_success_in_the_envelope_is_a_failure()
    {
        using var client = Client(new RecordingServer(_ => """{"success":false,"message":"Olmadı."}"""));

        // The failure comes only from the envelope's success:false, and its message becomes Error.
        var failed = await client.SendActionAsync(HttpMethod.Post, "api/no");

        Assert.False(failed.IsSuccess);
        Assert.Equal("Olmadı.", failed.Error);
    }

    [Fact]
    public async Task Error_body_gives_message_status_and_errors_code()
    {
        using var client = Client(new RecordingServer(_ =>
            """{"message":"Kurye kapasitesi dolu.","errors":{"code":["capacity_exceeded"]}}""", HttpStatusCode.Conflict));

        var outcome = await client.SendActionAsync(HttpMethod.Post, "api/reassign");

        Assert.False(outcome.IsSuccess);
        Assert.Equal("Kurye kapasitesi dolu.", outcome.Error);
        Assert.Equal(409, outcome.StatusCode);
        // The code is read from the errors.code array in the body, next to the 409 status and the
        // message.
        Assert.Equal("capacity_exceeded", outcome.Code);
    }

    [Fact]
    public async Task Upgrade_required_raises_the_signal_and_blocks_later_calls()
    {
        var server = new RecordingServer(_ => """{"message":"Yeni sürüm gerekli.","minimumVersion":"9.9.9"}""", HttpStatusCode.UpgradeRequired);
        using var client = Client(server);
        string? raised = null;
        Action<string?> onRaised = v => raised = v;
        // The signal is static, so the handler is removed in finally to keep it from firing in
        // other tests.
        UpdateRequiredSignal.Raised += onRaised;
        try
        {
            var first = await client.GetAsync<List<int>>("api/items");
            var second = await client.GetAsync<List<int>>("api/items");

            // The signal carries the minimumVersion from the 426 body.
            Assert.Equal("9.9.9", raised);
            Assert.Equal(ApiClient.UpdateRequiredCode, first.Code);
            Assert.Equal(ApiClient.UpdateRequiredCode, second.Code);
            // Two calls reach the client but only one reaches the server. After the 426 the client
            // answers the second call itself with UpdateRequiredCode.
            Assert.Single(server.Seen);
        }
        finally { UpdateRequiredSignal.Raised -= onRaised; }
    }

    /// <summary>Sends the headers of a success, then a body that never comes.</summary>
    private sealed class StalledBody : HttpMessageHandler
    {
        /// <summary>
        /// Nothing ever writes to the pipe or completes it, so reading the content waits forever
        /// and only the client's own timeout can end the call.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(new Pipe().Reader.AsStream()) });
    }

    [Fact]
    public async Task A_body_that_stalls_after_the_headers_ends_in_the_timeout_failure()
    {
        using var client = new ApiClient(new Uri("http://localhost:5156/"), "key", null, new StalledBody());

        var call = client.GetAsync<List<int>>("api/items");

        // The call must finish before the 40-second guard delay. If body reading had no time
        // limit, WhenAny would return the delay task and Assert.Same would fail.
        Assert.Same(call, await Task.WhenAny(call, Task.Delay(TimeSpan.FromSeconds(40))));
        Assert.Equal("İstek zaman aşımına uğradı. Lütfen tekrar deneyin.", (await call).Error);
    }

    [Fact]
    public async Task Log_upload_sends_the_queued_warnings_past_a_broken_line()
    {
        var directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(directory);
        // AppLog writes to a fresh temp folder so the queue file's content is known. The path is
        // set back to null in finally.
        AppLog.Directory = directory;
        try
        {
            // The queue file starts with a single truncated JSON line ahead of the real warning,
            // and the upload must get past it.
            File.WriteAllText(Path.Combine(directory, "pending-upload.jsonl"), "{\"TimeUtc\":\"2026-12-\n");
            AppLog.Warning("Yedek kayit 42", "test");
            var server = new RecordingServer(_ => """{"success":true}""");

            // The uploader works after construction without being called, so the test polls up to
            // 50 times at 100 ms, about five seconds, for the first request and then disposes the
            // uploader.
            using (new LogUploader(new HttpPanelApi(Client(server))))
                for (var i = 0; i < 50 && server.Seen.Count == 0; i++) await Task.Delay(100);

            // Exactly one request arrived, and its body holds the warning text.
            Assert.Contains("Yedek kayit 42", Assert.Single(server.Seen).Body);
        }
        finally { AppLog.Directory = null!; }
    }
}
