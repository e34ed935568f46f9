// Stands in for Amazon.SecretsManager.Model.GetSecretValueRequest of the AWSSDK.SecretsManager package.
namespace Amazon.SecretsManager.Model;

public class GetSecretValueRequest
{
    public string SecretId { get; set; }
}
