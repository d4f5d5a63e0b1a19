// Stand-in for the Unibase platform's ConfigurationRegistry, which can't be had: holds the app's configuration.
using Microsoft.Extensions.Configuration;

namespace Unibase.Configurations
{
    public static class ConfigurationRegistry
    {
        /// <summary>
        /// Gets or sets the app's configuration, set once by the start.
        /// </summary>
        public static IConfiguration Configuration { get; set; }
    }
}
