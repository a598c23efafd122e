/*
 * Buffers each response so that chosen status codes can have their body replaced with a JSON error
 * object. The request is skipped when disabled or excluded, or a custom handler can end it early.
 * Otherwise the next components write into a memory stream. Afterwards, an intercepted 401 or 403
 * is rewritten from the configured code and message. Any other response is copied to the real
 * stream unchanged.
 */
using TelteLin.Models;
using TelteLin.Options;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace TelteLin.Midllewares
{
    public class AuthorizationResponseMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly AuthorizationResponseOptions _options;
        private readonly ILogger<AuthorizationResponseMiddleware> _logger;
        private readonly JsonSerializerOptions _jsonOptions;
        public AuthorizationResponseMiddleware(
            RequestDelegate next,
            IOptions<AuthorizationResponseOptions> options,
            ILogger<AuthorizationResponseMiddleware> logger,
            IOptions<JsonOptions> mvcJsonOptions)
        {
            _next = next;
            _options = options.Value;
            _logger = logger;
            // Reuses the MVC JSON serializer settings so error bodies follow the same naming and
            // formatting as controller output.
            _jsonOptions = mvcJsonOptions.Value.JsonSerializerOptions;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // Contains tests each whole entry for equality with the path, so an entry does not
            // exclude its sub-paths.
            if (!_options.Enabled || _options.ExcludePaths.Contains(context.Request.Path))
            {
                await _next(context);
                return;
            }

            if (_options.CustomResponseHandler != null)
            {
                // Runs before the pipeline, so no status exists yet and 0 is passed; returning
                // true ends the request without calling the next component.
                var handled = await _options.CustomResponseHandler(context, 0);
                if (handled) return;
            }

            var originalBodyStream = context.Response.Body;
            // Buffering keeps the downstream body from reaching the client until the status code
            // has been checked.
            using var responseBody = new MemoryStream();

            try
            {
                context.Response.Body = responseBody;

                await _next(context);

                // With InterceptStatusCodes {401, 403}, a 403 is rewritten, while a 404 takes the
                // else branch and is passed through as written.
                if (_options.InterceptStatusCodes.Contains(context.Response.StatusCode))
                {
                    await HandleAuthorizationErrorAsync(context, originalBodyStream);
                }
                else
                {
                    context.Response.Body = originalBodyStream;
                    if (responseBody.Length > 0)
                    {
                        responseBody.Seek(0, SeekOrigin.Begin);
                        await responseBody.CopyToAsync(originalBodyStream);
                    }
                }
            }
            catch (Exception ex)
            {
                // The real stream is restored before rethrowing so outer exception handlers write
                // to the client rather than to the disposed buffer.
                context.Response.Body = originalBodyStream;
                _logger?.LogError(ex, "授权响应中间件处理异常");
                throw;
            }
            finally
            {
                if (context.Response.Body != originalBodyStream)
                {
                    context.Response.Body = originalBodyStream;
                }
            }
        }

        private async Task HandleAuthorizationErrorAsync(HttpContext context, Stream originalBodyStream)
        {
            var statusCode = context.Response.StatusCode;
            var isAuthenticated = context.User.Identity?.IsAuthenticated ?? false;

            // Only 401 and 403 have a configured response; any other intercepted code gets null
            // and its buffered body is copied through.
            var errorConfig = statusCode switch
            {
                StatusCodes.Status403Forbidden => _options.ForbiddenResponse,
                StatusCodes.Status401Unauthorized => _options.UnauthorizedResponse,
                _ => null
            };

            if (errorConfig == null)
            {
                var bufferedBody = context.Response.Body;
                context.Response.Body = originalBodyStream;
                // Copying an empty buffer writes nothing, so a positive ContentLength with an
                // empty buffer is harmless.
                if (context.Response.ContentLength > 0 || bufferedBody.Length > 0)
                {
                    bufferedBody.Seek(0, SeekOrigin.Begin);
                    await bufferedBody.CopyToAsync(originalBodyStream);
                }
                return;
            }

            if (_options.EnableLogging)
            {
                _logger?.LogWarning(
                    "授权拦截：Status={StatusCode}, Authenticated={Authenticated}, Path={Path}, Method={Method}, TraceId={TraceId}",
                    statusCode, isAuthenticated, context.Request.Path, context.Request.Method, context.TraceIdentifier);
            }

            var response = new ResponceBody(errorConfig.Code, errorConfig.Message, null);

            if (_options.IncludeTraceId)
            {
                response.TraceId = context.TraceIdentifier;
            }

            if (_options.IncludePath)
            {
                // The dictionary is created only when it is needed, and the timestamp is in Unix
                // seconds.
                response.Extensions ??= new Dictionary<string, object?>();
                response.Extensions["path"] = $"{context.Request.Method} {context.Request.Path}";
                response.Extensions["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }

            // The buffered downstream body is dropped here: only the JSON object reaches the
            // client, and the original status is set again.
            context.Response.Body = originalBodyStream;
            context.Response.ContentType = "application/json";
            context.Response.StatusCode = statusCode;

            await context.Response.WriteAsJsonAsync(response, _jsonOptions);
        }
    }
}
