// Replaces the System.CommandLine.Hosting package, which can't be had here: runs each invocation inside a
// generic host and lets a host-resolved handler serve a command.
using System.CommandLine.Builder;
using System.CommandLine.Invocation;
using System.CommandLine.NamingConventionBinder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace System.CommandLine.Hosting;

public static class HostingExtensions
{
    public static CommandLineBuilder UseHost(this CommandLineBuilder builder,
        Func<string[], IHostBuilder> hostBuilderFactory, Action<IHostBuilder> configureHost)
    {
        return builder.AddMiddleware(async (context, next) =>
        {
            var hostBuilder = hostBuilderFactory(context.ParseResult.UnmatchedTokens.ToArray());
            hostBuilder.Properties[typeof(InvocationContext)] = context;
            configureHost(hostBuilder);

            using var host = hostBuilder.Build();
            context.BindingContext.AddService(typeof(IHost), _ => host);
            await host.StartAsync(context.GetCancellationToken());
            await next(context);
            await host.StopAsync();
        });
    }

    /// <summary>
    /// When the parsed command is a TCommand, its handler becomes a THandler resolved from the host, with its
    /// properties bound from the command's options by name.
    /// </summary>
    public static IHostBuilder UseCommandHandler<TCommand, THandler>(this IHostBuilder builder)
        where TCommand : Command
        where THandler : class, ICommandHandler
    {
        var context = (InvocationContext)builder.Properties[typeof(InvocationContext)];
        if (context.ParseResult.CommandResult.Command is not TCommand command) return builder;

        builder.ConfigureServices(services => services.AddTransient<THandler>());
        command.SetHandler(async (InvocationContext invocation) =>
        {
            var host = (IHost)invocation.BindingContext.GetService(typeof(IHost))!;
            var handler = host.Services.GetRequiredService<THandler>();
            new ModelBinder<THandler>().UpdateInstance(handler, invocation.BindingContext);
            invocation.ExitCode = await handler.InvokeAsync(invocation);
        });
        return builder;
    }
}
