/*
 * Builds and runs the wizard's final task list. Refresh reads cached and orphaned products, turns
 * each component's flags into download, removal and install operations, and records the design
 * application installations those products target. A one-second timer polls those installations so
 * that finishing stays disabled while any of them is running. Finish runs downloads, then
 * removals, then installs, and skips any install whose matching removal failed.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using GalmeFen.Installer.Allplan;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Models;
using GalmeFen.Installer.Services;

namespace GalmeFen.Installer.ViewModels;

public sealed partial class InstallViewModel : WizardPageViewModelBase
{
	private readonly IAllplanService _allplanService;
	private readonly IMemoryCache _cache;
	private readonly ILogger<InstallViewModel> _logger;

	/// <summary>
	/// The timer runs on the application dispatcher, so its ticks run on the UI thread and can set
	/// bound properties directly.
	/// </summary>
	private readonly DispatcherTimer _timer = new(DispatcherPriority.Background, Application.Current.Dispatcher);
	private readonly IInstallerService _installerService;

	/// <summary>
	/// This list stays empty until Refresh runs, so until then the timer reports nothing as
	/// running.
	/// </summary>
	private IReadOnlyList<AllplanInstallation> _allplanInstallations = [];

	[ObservableProperty]
	private bool _hasDownloads;

	[ObservableProperty]
	private bool _hasRemovals;

	[ObservableProperty]
	private bool _hasInstalls;

	[ObservableProperty]
	private bool _isInstalled;

	[ObservableProperty]
	private bool _isAllplanRunning;

	[ObservableProperty]
	private string _heading = "Aufgaben";

	public ObservableCollection<InstallerOperation> Removals { get; } = [];
	public ObservableCollection<InstallerOperation> Installs { get; } = [];
	public ObservableCollection<InstallerOperation> Downloads { get; } = [];

	public InstallViewModel(IInstallerService installerService, IAllplanService allplanService, IMemoryCache cache, ILogger<InstallViewModel> logger)
	{
		_installerService = installerService;
		_allplanService = allplanService;
		_cache = cache;
		_logger = logger;

		_timer.Interval = TimeSpan.FromSeconds(1);
		_timer.Tick += (s, e) =>
		{
			IsAllplanRunning = _allplanInstallations.Any(i => i.IsRunning());
			// Forces commands to re-query CanExecute, so the finish button picks up the latest
			// running state.
			CommandManager.InvalidateRequerySuggested();
		};

		_timer.Start();
	}

	public override async void Finish(Action baseAction)
	{
		IsBusy = true;

		var failedRemovals = new List<InstallerOperation>();

		// 1) Downloads
		foreach (var download in Downloads)
		{
			// Download results are not checked; only removal failures affect the later steps.
			await _installerService.DoOperationAsync(download);
		}

		// 2) Deinstallationen
		foreach (var removal in Removals)
		{
			var ok = await _installerService.DoOperationAsync(removal);
			if (!ok)
			{
				failedRemovals.Add(removal);
			}
		}

		// 3) Installationen (überspringen, falls deinstallation fehlgeschlagen ist)
		foreach (var install in Installs)
		{
			// An install is matched to a failed removal by product name and component name. For
			// example, an update whose old version could not be removed is marked Skipped and not
			// installed.
			if (failedRemovals.Any(r => r.Product.ProductName == install.Product.ProductName
									 && r.Component.Name == install.Component.Name))
			{
				install.State = InstallerOperationState.Skipped;
				continue;
			}

			await _installerService.DoOperationAsync(install);
		}

		IsInstalled = true;
	}

	public override bool CanFinishExecute(bool baseValue)
	{
		// Finishing needs at least one queued operation, no run in progress and no running design
		// application.
		return !IsBusy && (HasDownloads || HasRemovals || HasInstalls) && !IsAllplanRunning;
	}

	[RelayCommand]
	private void Exit()
	{
		Application.Current.Shutdown(0);
	}

	[RelayCommand]
	private void Refresh()
	{
		try
		{
			var products = _cache.Get<IEnumerable<InstallerProduct>>(CacheItems.Products) ?? Enumerable.Empty<InstallerProduct>();
			var orphaned = _cache.Get<IEnumerable<InstallerProduct>>(CacheItems.OrphanedProducts) ?? Enumerable.Empty<InstallerProduct>();
			var all = products.Concat(orphaned).ToList();

			var downloads = all.SelectMany(p => p.Components.Where(c => c.ShouldDownload)
				.Select(c => new InstallerOperation { Product = p, Component = c, Version = c.EffectiveVersion, Action = InstallerAction.DownloadOnly })).ToList();

			// Repair and update flags put a component in both lists, so it is removed at
			// InstalledVersion and then reinstalled at EffectiveVersion.
			var removals = all.SelectMany(p => p.Components.Where(c => c.ShouldRemove || c.ShouldRepair || c.ShouldUpdate)
				.Select(c => new InstallerOperation { Product = p, Component = c, Version = c.InstalledVersion, Action = InstallerAction.Remove })).ToList();

			var installs = all.SelectMany(p => p.Components.Where(c => c.ShouldInstall || c.ShouldRepair || c.ShouldUpdate)
				.Select(c => new InstallerOperation { Product = p, Component = c, Version = c.EffectiveVersion, Action = InstallerAction.Install })).ToList();

			Downloads.Clear();

			foreach (var download in downloads)
			{
				Downloads.Add(download);
			}

			HasDownloads = Downloads.Any();

			Removals.Clear();

			foreach (var removal in removals)
			{
				Removals.Add(removal);
			}

			HasRemovals = removals.Any();

			Installs.Clear();

			foreach (var install in installs)
			{
				Installs.Add(install);
			}

			HasInstalls = installs.Any();

			// Products whose target version has no installation give null and are dropped, so only
			// existing installations are polled.
			_allplanInstallations = all.Select(p => _allplanService.GetInstallation(p.AllplanVersion)).Where(i => i is not null).ToList();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Vorbereiten der Produktauswahl fehlgeschlagen");
		}
	}
}
