/*
 * Builds a view for a view model by reflection from a name derived from its type. Two view models
 * get fixed names, three name checks serve as a last resort, and a TextBlock is shown when nothing
 * fits.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ObreNia.Desktop.ViewModels;

namespace ObreNia.Desktop.Views;

/// <summary>
/// Picks a view by name. It swaps ".ViewModels." for ".Views." and removes "ViewModel". For
/// example, ObreNia.Desktop.ViewModels.CourierListViewModel becomes
/// ObreNia.Desktop.Views.CourierList. It tries that name with "View" appended first, then the name
/// alone.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null)
            return new TextBlock { Text = "Missing data context" };

        var vmType = data.GetType();
        var viewTypeName = vmType.FullName?
            .Replace(".ViewModels.", ".Views.")
            .Replace("ViewModel", "");

        if (vmType.Name == "MainPageViewModel")
            viewTypeName = "ObreNia.Desktop.Views.MainPage";
        else if (vmType.Name == "MapCombinedViewModel")
            viewTypeName = "ObreNia.Desktop.Views.CombinedMapView";

        // Type.GetType with a bare type name searches only the calling assembly and the core
        // library, so a view found this way must live in this assembly.
        var viewType = viewTypeName is null ? null : Type.GetType(viewTypeName + "View");
        if (viewType is null)
            viewType = viewTypeName is null ? null : Type.GetType(viewTypeName);

        // CreateInstance needs a public parameterless constructor; a found type that is not a
        // Control falls through to the checks below.
        if (viewType is not null && Activator.CreateInstance(viewType) is Control control)
            return control;

        // These branches compare the data's type name with view class names through nameof and
        // return WorkOfficeView or PickingPageView.
        if (vmType.Name == nameof(Views.WorkOfficeFleetView))
            return new Views.WorkOfficeView();
        if (vmType.Name == nameof(Views.WorkOfficeCoreView))
            return new Views.WorkOfficeView();

        if ((vmType.Name == nameof(Views.PickingPageView)) || (vmType.Name == nameof(Views.PickingPageAdminView)))
            return new Views.PickingPageView();

        return new TextBlock { Text = "Not found: " + viewTypeName + "View" };
    }

    public bool Match(object? data) => data is ViewModelBase;
}
