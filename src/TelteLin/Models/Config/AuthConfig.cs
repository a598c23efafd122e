/*
 * Authentication settings whose sections all start as fresh instances, so nested reads find no
 * null unless a section is set to null.
 */
using System.Collections.Generic;

namespace TelteLin.Models;

public class AuthConfig
{
    public JwtConfig Jwt { get; set; } = new JwtConfig();
    public ApiKeyConfig ApiKey { get; set; } = new ApiKeyConfig();
    public OAuth2Config OAuth2 { get; set; } = new OAuth2Config();
    public OpenIdConnectConfig OpenIdConnect { get; set; } = new OpenIdConnectConfig();
}

public class ApiKeyConfig
{
    public string HeaderName { get; set; } = "X-Api-Key";
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Maps a name to the secret expected in the header; with Enabled left true and this empty,
    /// every presented key fails.
    /// </summary>
    public Dictionary<string, string> Keys { get; set; } = new();
}

public class JwtConfig
{
}

public class OAuth2Config
{
}

public class OpenIdConnectConfig
{
}
