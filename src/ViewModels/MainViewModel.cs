/*
 * Main view model with no properties or commands, and its constructor performs no setup.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalmeFen.Installer.Services;
using Telerik.Windows.Controls;

namespace GalmeFen.Installer.ViewModels
{
    public sealed partial class MainViewModel : ObservableObject 
    {
        public MainViewModel()
        { 
        }
    }
}
