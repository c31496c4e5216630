/*
 * Base of the wizard pages' view models. The wizard's command provider asks the selected page's
 * view model whether it may move on or finish and lets it do so, handing in the wizard's own answer
 * and action as the base; by default the view model keeps to them.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace GalmeFen.Installer.Controls;

public abstract partial class WizardPageViewModelBase : ObservableObject
{
    [ObservableProperty] private bool _isBusy;

    public virtual bool CanMoveCurrentToNextExecute(bool baseValue) => baseValue;

    public virtual void MoveCurrentToNext(Action baseAction) => baseAction();

    public virtual bool CanFinishExecute(bool baseValue) => baseValue;

    public virtual void Finish(Action baseAction) => baseAction();
}
