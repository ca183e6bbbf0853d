/*
 * Builds and runs the ASP.NET Core host for the controller REST API, and can run as a Windows
 * service. Start registers controllers, shared polling singletons, a background hosted service,
 * Swagger docs and JSON converters, then maps routes and blocks in Run. When CompilerInfo.Release
 * is set, event-log entries bracket that blocking call.
 */
using CommonData.Machine;
using Controller.Common;
using Controller.Converters;
using Controller.HostedServices;
using CommonData.Managers.EnvironmentHelpers;
using System.Diagnostics;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting.WindowsServices;
using Microsoft.OpenApi.Models;
using System.Text.Json.Serialization;
using Controller.SharedObjects;

namespace Business.Communication.RestAPI;

/// <summary>
/// Start Class REST API
/// </summary>
public class RestAPIStarter
{
    /// <summary>
    /// The built host, kept after Build so that the pipeline setup and Run below use the same
    /// instance.
    /// </summary>
    private WebApplication _app;

    /// <summary>
    /// Start REST API
    /// </summary>
    public void Start()
    {
        if(CompilerInfo.Release)
            EventLog.WriteEntry("QX700InstrumentController", "Start service");

        // Under a Windows service the content root is pinned to the executable's directory,
        // because the service process does not start in that directory; otherwise the default root
        // is kept.
        var options = new WebApplicationOptions
        {
            ContentRootPath =  WindowsServiceHelpers.IsWindowsService() ? AppContext.BaseDirectory : default,
            ApplicationName = Process.GetCurrentProcess().ProcessName
        };
        var builder = WebApplication.CreateBuilder(options);
        builder.Services.AddControllers();
        // These are singletons so that the instances the hosted service connects are the same ones
        // the controllers later query.
        builder.Services.AddSingleton<IPollingLoadingArea, PollingLoadingArea>();
        builder.Services.AddSingleton<IPollingChips, PollingChips>();
        builder.Services.AddSingleton<IPollingFeatures, PollingFeatures>();
        // Runs beside the web host and boots the instrument libraries that fill the shared service
        // references the controllers read.
        builder.Services.AddHostedService<HostedServiceRestAPI>();
        builder.Services.AddEndpointsApiExplorer();
        builder.Services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Version = "v1",
                Title = "QX700 Instrument Controller API",
                Description = "A Rest API for managing QX700 Instrument Controller<br>Controller Version:" + MainServiceLibraries.MetaDataInstrument.SoftwareVersion,
                TermsOfService = new Uri("https://www.instrument-vendor.example//"),
            });
            // RestAPI
            var xmlFilename = $"{Assembly.GetExecutingAssembly().GetName().Name}.xml";
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFilename), true);
            // CommunicationRestAPI
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "CommunicationRestApi.xml"), true);
            // CommonData
            options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, "CommonData.xml"), true);
        });
        builder.Services.AddControllersWithViews().AddJsonOptions(options =>
        {
            // serialize enums as string instead of int
            options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
            options.JsonSerializerOptions.Converters.Add(new DateTimeIso8601Converter());
            
        });

        builder.Host.UseWindowsService();
        _app = builder.Build();
        // Listens over plain HTTP on port 5000 on every IPv4 interface.
        _app.Urls.Add("http://0.0.0.0:5000/");
        if (EnvironmentManager.SwaggerAllowed())
        {
            _app.UseSwagger();
            _app.UseSwaggerUI();
        }
        _app.UseAuthorization();
        _app.MapControllers();
        // Blocks until the host shuts down, so the stop entry below is written only after the
        // service ends.
        _app.Run();
        
        if(CompilerInfo.Release)
            EventLog.WriteEntry("QX700InstrumentController", "Stop service");
    }
}
