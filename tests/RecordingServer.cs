using System.Net;
using System.Text;

namespace ObreNia.Desktop.Tests;

/// <summary>Test stand-in for the company's server: answers each request by its path, with <c>status</c>, and keeps
/// what was sent: the body text, or the multipart parts as name → value or file name and content type.</summary>
public sealed class RecordingServer(Func<string, string> answer, HttpStatusCode status = HttpStatusCode.OK) : HttpMessageHandler
{
    public List<(HttpRequestMessage Request, string Body, Dictionary<string, string> Parts)> Seen { get; } = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var parts = new Dictionary<string, string>();
        if (request.Content is MultipartFormDataContent multipart)
            foreach (var part in multipart)
                parts[part.Headers.ContentDisposition!.Name!.Trim('"')] = part.Headers.ContentDisposition.FileName is { } file
                    ? $"{file.Trim('"')} {part.Headers.ContentType}"
                    : await part.ReadAsStringAsync(ct);
        var body = request.Content is null or MultipartFormDataContent ? "" : await request.Content.ReadAsStringAsync(ct);
        Seen.Add((request, body, parts));
        return new HttpResponseMessage(status)
        {
            Content = new StringContent(answer(request.RequestUri!.AbsolutePath), Encoding.UTF8, "application/json"),
        };
    }
}
