// Stand-in for the Unibase platform's DependencyConfig, which can't be had: resolves from the app's services.
using Microsoft.Extensions.DependencyInjection;

namespace Unibase.Dependency
{
    public static class DependencyConfig
    {
        /// <summary>
        /// Gets or sets the app's service provider, set once by the start.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Resolves a registered service.
        /// </summary>
        public static T Resolve<T>() => ServiceProvider.GetRequiredService<T>();
    }
}
