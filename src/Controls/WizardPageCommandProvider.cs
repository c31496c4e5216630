/*
 * Command provider of the install wizard: hands Next and Finish, and whether they may run, to the
 * view model of the selected page, with the wizard's own answer or action as the base.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Wizard;

namespace GalmeFen.Installer.Controls;

public class WizardPageCommandProvider : WizardCommandProvider
{
    public WizardPageCommandProvider() : base(null)
    {
    }

    private WizardPageViewModelBase? ViewModel => Wizard?.SelectedPage?.DataContext as WizardPageViewModelBase;

    protected override bool CanMoveCurrentToNextExecute()
        => ViewModel?.CanMoveCurrentToNextExecute(base.CanMoveCurrentToNextExecute()) ?? base.CanMoveCurrentToNextExecute();

    protected override void MoveCurrentToNext()
    {
        if (ViewModel is { } viewModel)
            viewModel.MoveCurrentToNext(base.MoveCurrentToNext);
        else
            base.MoveCurrentToNext();
    }

    protected override bool CanFinishExecute()
        => ViewModel?.CanFinishExecute(base.CanFinishExecute()) ?? base.CanFinishExecute();

    protected override void Finish()
    {
        if (ViewModel is { } viewModel)
            viewModel.Finish(base.Finish);
        else
            base.Finish();
    }
}
