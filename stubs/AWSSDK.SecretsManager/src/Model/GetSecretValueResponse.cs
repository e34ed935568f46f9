// Stands in for Amazon.SecretsManager.Model.GetSecretValueResponse of the AWSSDK.SecretsManager package.
namespace Amazon.SecretsManager.Model;

public class GetSecretValueResponse
{
    public string SecretString { get; set; }
}
