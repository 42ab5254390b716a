// Stand-in for the CMS framework (Elvavex): logging through the app's ILoggerFactory (console when there is none).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Elvavex.Helpers;

public static class LogHelper
{
    private static ILogger logger<T>()
        => Environment.Provider?.GetService<ILoggerFactory>()?.CreateLogger<T>() ?? (ILogger)new ConsoleLogger(typeof(T).Name);

    public static void LogException<T>(Exception ex, string? message = null) => logger<T>().LogError(ex, "{Message}", message ?? ex.Message);

    public static void LogMessage<T>(object sender, LogLevel level, string message) => logger<T>().Log(level, "{Message}", message);

    public static void Debug<T>(object sender, string message) => logger<T>().LogDebug("{Message}", message);

    private sealed class ConsoleLogger(string name) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel)) Console.Error.WriteLine($"{logLevel} {name}: {formatter(state, exception)} {exception}");
        }
    }
}
