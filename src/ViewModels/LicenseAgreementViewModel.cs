/*
 * Backs the license agreement wizard page: the constructor loads the license text stream from the
 * resources service, and moving to the next page stays blocked until the user accepts.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalmeFen.Installer.Controls;
using GalmeFen.Installer.Services;
using System.IO;

namespace GalmeFen.Installer.ViewModels
{
    public sealed partial class LicenseAgreementViewModel : WizardPageViewModelBase
    {
        [ObservableProperty]
        private bool _isAccepted;

        [ObservableProperty]
        private Stream _license;

        [ObservableProperty]
        private string _heading = "Lizenzvereinbarung";

        public LicenseAgreementViewModel(IResourcesService resources)
        {
            _license = resources.GetLicense();
        }

        /// <summary>
        /// Next is allowed only when IsAccepted and the base rule are both true.
        /// </summary>
        public override bool CanMoveCurrentToNextExecute(bool baseValue) =>
            IsAccepted && baseValue;
    }
}
