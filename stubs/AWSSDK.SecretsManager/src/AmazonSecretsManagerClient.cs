// Stands in for Amazon.SecretsManager.AmazonSecretsManagerClient of the AWSSDK.SecretsManager package
// (not served by the NuGet feed): GetSecretValue over the service's JSON protocol, signed with
// Signature Version 4, credentials and regions taken from AWSSDK.Core.
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Runtime;
using Amazon.Runtime.CredentialManagement;
using Amazon.Runtime.Credentials;
using Amazon.SecretsManager.Model;

namespace Amazon.SecretsManager;

public class AmazonSecretsManagerClient : IDisposable
{
    private const string Service = "secretsmanager";
    private readonly AWSCredentials _credentials;
    private readonly AmazonSecretsManagerConfig _config;
    private readonly HttpClient _http = new HttpClient();

    /// <summary>Credentials from the configured profile, else from the SDK's default chain.</summary>
    public AmazonSecretsManagerClient(AmazonSecretsManagerConfig config)
        : this(config.Profile != null && new CredentialProfileStoreChain(config.Profile.Location).TryGetAWSCredentials(config.Profile.Name, out var credentials)
            ? credentials : DefaultAWSCredentialsIdentityResolver.GetCredentials(null), config)
    {
    }

    public AmazonSecretsManagerClient(string awsAccessKeyId, string awsSecretAccessKey, AmazonSecretsManagerConfig config)
        : this(new BasicAWSCredentials(awsAccessKeyId, awsSecretAccessKey), config)
    {
    }

    private AmazonSecretsManagerClient(AWSCredentials credentials, AmazonSecretsManagerConfig config)
    {
        _credentials = credentials;
        _config = config;
    }

    public async Task<GetSecretValueResponse> GetSecretValueAsync(GetSecretValueRequest request, CancellationToken cancellationToken = default)
    {
        var region = _config.ResolveRegion().SystemName;
        var uri = new Uri(_config.ServiceURL ?? $"https://{Service}.{region}.amazonaws.com/");
        var body = JsonSerializer.Serialize(new { request.SecretId });
        var creds = await _credentials.GetCredentialsAsync().ConfigureAwait(false);
        var now = DateTime.UtcNow;
        var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'");
        var date = amzDate.Substring(0, 8);

        // Signature Version 4: canonical request -> string to sign -> key derived from the date,
        // region and service.
        var headers = new (string Name, string Value)[]
        {
            ("content-type", "application/x-amz-json-1.1"), ("host", uri.Authority),
            ("x-amz-date", amzDate), ("x-amz-target", "secretsmanager.GetSecretValue")
        }.Concat(creds.UseToken ? new[] { ("x-amz-security-token", creds.Token) } : Array.Empty<(string, string)>()).OrderBy(h => h.Item1, StringComparer.Ordinal).ToArray();
        var signedHeaders = string.Join(";", headers.Select(h => h.Item1));
        var canonical = $"POST\n{uri.AbsolutePath}\n\n{string.Concat(headers.Select(h => h.Item1 + ":" + h.Item2 + "\n"))}\n{signedHeaders}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(body)))}";
        var scope = $"{date}/{region}/{Service}/aws4_request";
        var toSign = $"AWS4-HMAC-SHA256\n{amzDate}\n{scope}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)))}";
        var key = new[] { date, region, Service, "aws4_request" }.Aggregate(Encoding.UTF8.GetBytes("AWS4" + creds.SecretKey), (k, part) => HMACSHA256.HashData(k, Encoding.UTF8.GetBytes(part)));
        var signature = Hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign)));

        using var message = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new StringContent(body, Encoding.UTF8) };
        message.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-amz-json-1.1");
        foreach (var (name, value) in headers.Where(h => h.Item1 != "content-type" && h.Item1 != "host"))
            message.Headers.TryAddWithoutValidation(name, value);
        message.Headers.TryAddWithoutValidation("Authorization", $"AWS4-HMAC-SHA256 Credential={creds.AccessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");

        // This stub sends the request once. The SDK retries throttled and failed requests.
        using var response = await _http.SendAsync(message, cancellationToken).ConfigureAwait(false);
        var json = JsonNode.Parse(await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false));
        if (response.IsSuccessStatusCode)
            return new GetSecretValueResponse { SecretString = (string)json?["SecretString"] };

        // Errors name their kind in __type, e.g. "ResourceNotFoundException" (possibly prefixed).
        var type = ((string)json?["__type"] ?? response.StatusCode.ToString()).Split('#').Last();
        var text = (string)(json?["message"] ?? json?["Message"]) ?? type;
        // This stub turns every other error kind into the base exception. The SDK throws specific
        // types such as InvalidParameterException.
        throw type == nameof(ResourceNotFoundException) ? new ResourceNotFoundException(text) : new AmazonSecretsManagerException(text);
    }

    private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

    public void Dispose() => _http.Dispose();
}
