/*
 * Sets up a small web app that stores "demo-key" under "demo" in the shared API-key table and
 * registers ApiKeyAuthenticationHandler as the "ApiKey" authentication scheme. Only authorized
 * callers reach /hello, which greets them by name.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using TelteLin;
using TelteLin.Extensions;
using TelteLin.Handlers;

TalmeRiaRuntimeManager.AuthConfig.ApiKey.Keys["demo"] = "demo-key";

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddAuthentication("ApiKey").AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>("ApiKey", null);
builder.Services.AddAuthorization();
builder.Services.AddAuthorizationResponse();

var app = builder.Build();
// This middleware is added before authentication and authorization, so it wraps both in the
// pipeline.
app.UseAuthorizationResponse();
app.UseAuthentication();
app.UseAuthorization();
app.MapGet("/hello", (ClaimsPrincipal user) => $"你好，{user.Identity!.Name}").RequireAuthorization();
app.Run();
