// Stand-in for the QuaraRia cloud API (the backend behind ApiReference that commands the heat pumps) and for
// Azure AD B2C (the sign-in service): one ASP.NET Core server on 127.0.0.1 with in-memory state. The API
// listens on plain HTTP (Kestrel:Endpoints:Api, port 5080), B2C on HTTPS (Kestrel:Endpoints:B2C, port 5443,
// the certificate stubs/make-cert.sh makes). The API accepts only the access tokens this server signs.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;

namespace ApiServer
{
    public static class Program
    {
        /// <summary>
        /// One request at a time, so the in-memory state needs no locks.
        /// </summary>
        private static readonly SemaphoreSlim Gate = new SemaphoreSlim(1);

        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = ProjectFolder() });
            var config = builder.Configuration;
            State.Config = config;

            var certificate = config.GetSection("Kestrel:Endpoints:B2C:Certificate");
            using (var cert = X509Certificate2.CreateFromPemFile(Path.GetFullPath(certificate["Path"], builder.Environment.ContentRootPath),
                Path.GetFullPath(certificate["KeyPath"], builder.Environment.ContentRootPath)))
            {
                SignIn.Key = new RsaSecurityKey(cert.GetRSAPrivateKey()) { KeyId = cert.Thumbprint };
            }
            SignIn.Issuer = $"{config["B2C:Instance"]}/{config["B2C:TenantId"]}/v2.0/";
            SignIn.ClientId = config["B2C:ClientId"];
            SignIn.ApiAudience = config["B2C:ApiAudience"];

            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddAuthorization();
            builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
            {
                o.MapInboundClaims = false;
                o.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = SignIn.Issuer,
                    ValidAudience = SignIn.ApiAudience,
                    IssuerSigningKey = SignIn.Key,
                    ClockSkew = TimeSpan.Zero
                };
            });

            var app = builder.Build();
            app.Use(async (context, next) =>
            {
                await Gate.WaitAsync();
                try
                {
                    await next(context);
                }
                catch (ApiException e)
                {
                    context.Response.StatusCode = e.Status;
                    await context.Response.WriteAsync(e.Message);
                }
                finally
                {
                    Gate.Release();
                }
            });
            app.UseAuthentication();
            app.UseAuthorization();

            SignIn.Map(app);
            IdentityApi.Map(app);
            SiteApi.Map(app);
            ZoneApi.Map(app);
            app.Run();
        }

        /// <summary>
        /// The folder of ApiServer.csproj (appsettings.json, certs/), found upwards from the program.
        /// </summary>
        private static string ProjectFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "ApiServer.csproj")))
                {
                    return dir.FullName;
                }
            }
            return Directory.GetCurrentDirectory();
        }
    }
}
