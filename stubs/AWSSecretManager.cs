// Stand-in for the maker's Stepico.AWSSecretManager package. AWS Secrets Manager can't be had here, so
// the secret's key/value JSON is read from the local file "<secretName>.json" instead.
using Microsoft.Extensions.Configuration;

namespace Stepico.AWSSecretManager;

public static class AmazonSecretsManagerExtensions
{
    /// <summary>
    /// Region and interval are not used by the stand-in. A missing file stops start-up.
    /// </summary>
    public static IConfigurationBuilder AddAmazonSecretsManager(this IConfigurationBuilder builder, string region,
        string secretName, bool reload, int interval)
    {
        return builder.AddJsonFile(Path.GetFullPath(secretName + ".json"), optional: false, reloadOnChange: reload);
    }
}
