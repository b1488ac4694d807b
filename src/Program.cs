/*
 * Starts the tool: builds the command line around SaveCommand and hosts it in a generic host whose
 * configuration is extended with values from AWS Secrets Manager. It then registers services and
 * binds SaveCommandHandler to the command. The secret settings come from four environment
 * variables, which are read again at each property access. Configuration is built before
 * ConfigureServices runs, so the services see the secrets-manager values through
 * hostContext.Configuration.
 */
using Stepico.Storage.Branching.Implementation;
using PELNOVAN.CLI.SyncStorage.CommandHandlers;
using PELNOVAN.CLI.SyncStorage.Commands;
using PELNOVAN.CLI.SyncStorage.Interfaces;
using PELNOVAN.CLI.SyncStorage.Services;
using System.CommandLine;
using System.CommandLine.Builder;
using System.CommandLine.Hosting;
using System.CommandLine.Parsing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Stepico.AWSSecretManager;
using Stepico.ObjectExtensions;

namespace PELNOVAN.CLI.SyncStorage;

internal class Program
{
    private static string AWSSecretRegion => Environment.GetEnvironmentVariable("AWS_SECRETS_REGION").GetValue<string>();
    private static string AWSSecretName => Environment.GetEnvironmentVariable("AWS_SECRETS_NAME").GetValue<string>();
    private static bool AWSSecretReload => Environment.GetEnvironmentVariable("AWS_SECRETS_RELOAD").GetValue<bool>();
    private static int AWSSecretInterval => Environment.GetEnvironmentVariable("AWS_SECRETS_INTERVAL").GetValue<int>();

    internal static async Task<int> Main(string[] args)
    {
        return await GetCommandLine()
            .UseHost(_ => Host.CreateDefaultBuilder(args), builder =>
            {
                builder.ConfigureAppConfiguration(confBuilder =>
                    {
                        // Only the secret name is checked; startup stops here with an exception
                        // when it is empty or whitespace.
                        if (string.IsNullOrWhiteSpace(AWSSecretName)) throw new Exception("EnvironmentVariable 'AWS_SECRETS_NAME' not found");

                        confBuilder.AddAmazonSecretsManager(AWSSecretRegion, AWSSecretName, AWSSecretReload, AWSSecretInterval);
                    })
                    .ConfigureServices((hostContext, services) =>
                    {
                        // TryAddSingleton keeps any earlier registration of the same interface.
                        services.TryAddSingleton<ISyncStorageService, SyncStorageService>();
                        services.AddStorageBranching(hostContext.Configuration);
                        services.TryAddSingleton<IFileManager, FileManager>();
                    })
                    .UseCommandHandler<SaveCommand, SaveCommandHandler>();

                // Clearing the providers silences host logging, so only the handler's own console
                // output appears.
                builder.ConfigureLogging(loggingBuilder => { loggingBuilder.ClearProviders(); });
            })
            .UseDefaults()
            .Build()
            .InvokeAsync(args);
    }

    private static CommandLineBuilder GetCommandLine()
    {
        return new CommandLineBuilder(new SaveCommand("Use this tool to save storage data as file."));
    }
}
