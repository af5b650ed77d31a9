using System.Net;
using System.Text;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.Services.Updates;

namespace ObreNia.Desktop.Tests;

public class ApiClientTests
{
    private sealed class Handler(Func<HttpRequestMessage, HttpResponseMessage> answer) : HttpMessageHandler
    {
        public List<HttpRequestMessage> Requests { get; } = [];

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            Requests.Add(request);
            return Task.FromResult(answer(request));
        }
    }

    private static HttpResponseMessage Json(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    private static ApiClient Client(Handler handler) =>
        new(new Uri("http://localhost:5156/"), "key", new AuthTokenStore(), handler);

    public sealed record Item(int Id, string Name);

    [Fact]
    public async Task Get_reads_bare_json_and_sends_key_and_version_headers()
    {
        var handler = new Handler(_ => Json(HttpStatusCode.OK, """[{"id":1,"name":"Bir"}]"""));
        using var client = Client(handler);

        var outcome = await client.GetAsync<List<Item>>("api/items");

        Assert.True(outcome.IsSuccess);
        Assert.Equal("Bir", Assert.Single(outcome.Value!).Name);
        Assert.Equal("key", handler.Requests[0].Headers.GetValues("X-Internal-Api-Key").Single());
        Assert.True(handler.Requests[0].Headers.Contains(ApiClient.VersionHeader));
    }

    [Fact]
    public async Task Send_unwraps_the_envelope_and_a_false_success_is_a_failure()
    {
        var handler = new Handler(r => r.RequestUri!.AbsolutePath.EndsWith("ok")
            ? Json(HttpStatusCode.OK, """{"success":true,"data":{"id":7,"name":"Yedi"},"message":"Kaydedildi."}""")
            : Json(HttpStatusCode.OK, """{"success":false,"message":"Olmadı."}"""));
        using var client = Client(handler);

        var ok = await client.SendAsync<Item>(HttpMethod.Post, "api/ok", new { a = 1 });
        var failed = await client.SendActionAsync(HttpMethod.Post, "api/no");

        Assert.Equal(7, ok.Value!.Id);
        Assert.Equal("Kaydedildi.", ok.Message);
        Assert.False(failed.IsSuccess);
        Assert.Equal("Olmadı.", failed.Error);
    }

    [Fact]
    public async Task Error_body_gives_message_status_and_errors_code()
    {
        var handler = new Handler(_ => Json(HttpStatusCode.Conflict,
            """{"message":"Kurye kapasitesi dolu.","errors":{"code":["capacity_exceeded"]}}"""));
        using var client = Client(handler);

        var outcome = await client.SendActionAsync(HttpMethod.Post, "api/reassign");

        Assert.False(outcome.IsSuccess);
        Assert.Equal("Kurye kapasitesi dolu.", outcome.Error);
        Assert.Equal(409, outcome.StatusCode);
        Assert.Equal("capacity_exceeded", outcome.Code);
    }

    [Fact]
    public async Task Upgrade_required_raises_the_signal_and_blocks_later_calls()
    {
        var handler = new Handler(_ => Json(HttpStatusCode.UpgradeRequired,
            """{"message":"Yeni sürüm gerekli.","minimumVersion":"9.9.9"}"""));
        using var client = Client(handler);
        string? raised = null;
        Action<string?> onRaised = v => raised = v;
        UpdateRequiredSignal.Raised += onRaised;
        try
        {
            var first = await client.GetAsync<List<Item>>("api/items");
            var second = await client.GetAsync<List<Item>>("api/items");

            Assert.Equal("9.9.9", raised);
            Assert.Equal(ApiClient.UpdateRequiredCode, first.Code);
            Assert.Equal(ApiClient.UpdateRequiredCode, second.Code);
            Assert.Single(handler.Requests);
        }
        finally { UpdateRequiredSignal.Raised -= onRaised; }
    }
}
