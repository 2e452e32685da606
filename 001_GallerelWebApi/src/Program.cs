using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Gallerel.Authorization.Authentication;
using Gallerel.Authorization.Policies;
using Gallerel.Model.Authentication;
using Gallerel.WebAPI.DataSecurity;
using Gallerel.WebAPI.DependencyInjection;
using Gallerel.WebAPI.Middlewares;
using Gallerel.WebAPI.Properties;
using System;
using System.Reflection;

var builder = WebApplication.CreateBuilder(args);

// Add services to the container.
var services = builder.Services;

builder.Logging.AddLog4Net();

// Add services to the Redis Cache.
services.AddStackExchangeRedisCache(options =>
{
    options.Configuration = builder.Configuration.GetConnectionString("Redis");
    options.InstanceName = "GallerelWebApi_";
});

// AUTHENTICATION
services.ConfigureAuthenticationProviderWebAPI(builder.Configuration);

// CORS
services.AddCrossOrigin();

services.AddOptions<AuthenticationConfiguration>()
    .Bind(builder.Configuration.GetSection($"IDP:Authentication"));

services.AddSingleton<IAuthenticationConfiguration>(sp => sp.GetRequiredService<IOptions<AuthenticationConfiguration>>()
    .Value);

// AUTHORIZATION
services.AddAuthorizationPolicies();
services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
services.AddAuthorizationsHandlers();

// MANAGERS AND REPOSITORIES and more
services.AddManagersRepositories();
services.AddManagers();
services.AddHelpers();

services.AddControllersWithViews(options =>
{
    options.ReturnHttpNotAcceptable = true;
})
.AddXmlDataContractSerializerFormatters();

// API SETTINGS
services.AddEndpointsApiExplorer();

// SWAGGER OAUTH for the test in swagger
services.ConfigureSwaggerGen(builder);

// SWAGGER OPEN API
services.AddSwaggerGenNewtonsoftSupport();

// swagger as an example in the api
// https://github.com/mattfrear/Swashbuckle.AspNetCore.Filters
services.AddSwaggerExamplesFromAssemblies(Assembly.GetEntryAssembly());

// PURPOSES
services.AddSingleton<DataProtectionPurposeStrings>();

var app = builder.Build();

app.UseCors("AnyOrigin");

if (app.Environment.IsDevelopment())
{
    // This can't be used in Production and raises a security alert.
    IdentityModelEventSource.ShowPII = true;
}

app.UseSwagger();
app.ConfigureAuthenticationProviderUseSwaggerUI();

app.UseHttpsRedirection();

app.UseAuthentication();
app.UseAuthorization();;

app.MapControllers();

app.Run();
