// Stands in for Amazon.SecretsManager.AmazonSecretsManagerException of the AWSSDK.SecretsManager package.
using System;

namespace Amazon.SecretsManager;

public class AmazonSecretsManagerException : Exception
{
    public AmazonSecretsManagerException(string message) : base(message)
    {
    }
}
