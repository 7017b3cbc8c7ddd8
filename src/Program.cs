/*
 * Builds the generic host, passes its configuration to ConfigHelper.Config and registers Worker as
 * the only hosted service, then runs until the host shuts down.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using RalleLor.Profiler.FTPOS.Helper;

namespace RalleLor.Profiler.FTPOS
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                { 
                    // ConfigureServices runs during Build, before Run starts Worker, so
                    // Configuration is set by the time SetVariableValue reads it.
                    ConfigHelper.Config.Configuration = hostContext.Configuration;
                    services.AddHostedService<Worker>();
                });
    }
}
