using CommunityToolkit.Mvvm.ComponentModel;

namespace GameItemTracker.ViewModels;

/// <summary>
/// Base of the page view models: the validation state that the pages show.
/// </summary>
public partial class MyBaseViewModel : ObservableObject
{
    [ObservableProperty] private bool hasValidationErrors;
    [ObservableProperty] private string validationErrorMessage;
}
