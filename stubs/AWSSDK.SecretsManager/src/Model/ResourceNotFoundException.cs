// Stands in for Amazon.SecretsManager.Model.ResourceNotFoundException of the AWSSDK.SecretsManager package:
// the service's answer when no secret has the given id.
namespace Amazon.SecretsManager.Model;

public class ResourceNotFoundException : AmazonSecretsManagerException
{
    public ResourceNotFoundException(string message) : base(message)
    {
    }
}
