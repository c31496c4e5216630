/*
 * Start of the wizard: a generic host with the settings of appsettings.json beside the program,
 * logging and the memory cache builds one instance each of the services, view models, pages and the
 * main window. On startup the pages go into the wizard in their order and the main window is shown;
 * at exit the host, and with it the installer service, is disposed.
 */
using System.Net.Http;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Services;
using GalmeFen.Installer.ViewModels;
using GalmeFen.Installer.Views;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer;

public partial class App : Application
{
    private static readonly Type[] PageOrder =
        [typeof(WelcomePage), typeof(LicenseAgreementPage), typeof(PreparationPage), typeof(SelectionPage), typeof(InstallPage), typeof(OptionsPage)];

    private readonly IHost _host;

    public App()
    {
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
        var services = builder.Services;
        services.AddMemoryCache();
        services.AddSingleton(new HttpClient { BaseAddress = new Uri(builder.Configuration["LicenseService:BaseAddress"]!) });
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<IAllplanService, AllplanService>();
        services.AddSingleton<IInstallerService, InstallerService>();
        services.AddSingleton<IResourcesService, ResourcesService>();
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<WelcomeViewModel>();
        services.AddSingleton<LicenseAgreementViewModel>();
        services.AddSingleton<PreparationViewModel>();
        services.AddSingleton<SelectionViewModel>();
        services.AddSingleton<InstallViewModel>();
        services.AddSingleton<OptionsViewModel>();
        foreach (var pageType in PageOrder)
            services.AddSingleton(pageType);
        services.AddSingleton<MainWindow>();
        _host = builder.Build();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        _host.Start();
        var mainWindow = _host.Services.GetRequiredService<MainWindow>();
        foreach (var pageType in PageOrder)
            mainWindow.InstallWizard.WizardPages.Add((WizardPage)_host.Services.GetRequiredService(pageType));
        mainWindow.Show();
        base.OnStartup(e);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _host.Dispose();
        base.OnExit(e);
    }
}
