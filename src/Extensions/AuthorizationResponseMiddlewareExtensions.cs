/*
 * Registers the authorization-response options and adds the middleware to the request pipeline.
 * Options can be set at registration, at pipeline setup, or both; the pipeline callback runs later
 * and so overrides registration values.
 */
using TelteLin.Midllewares;
using TelteLin.Options;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace TelteLin.Extensions
{
    public static class AuthorizationResponseMiddlewareExtensions
    {
        public static IServiceCollection AddAuthorizationResponse(
            this IServiceCollection services,
            Action<AuthorizationResponseOptions>? configure = null)
        {
            // A null configure still registers the options, so the middleware runs with the
            // defaults of AuthorizationResponseOptions.
            services.Configure<AuthorizationResponseOptions>(options =>
            {
                configure?.Invoke(options);
            });

            return services;
        }

        public static IApplicationBuilder UseAuthorizationResponse(
            this IApplicationBuilder app,
            Action<AuthorizationResponseOptions>? options = null)
        {
            if (options != null)
            {
                var serviceProvider = app.ApplicationServices;
                var config = serviceProvider.GetService<IOptions<AuthorizationResponseOptions>>();
                if (config != null)
                {
                    // This edits the cached IOptions value before the middleware is added, so the
                    // middleware sees these changes when it reads options.Value in its
                    // constructor.
                    options(config.Value);
                }
            }

            return app.UseMiddleware<AuthorizationResponseMiddleware>();
        }
    }
}
