/*
 * Checks the restaurants page and its dialogs over demo services. It covers listing and paging,
 * the three-step add and edit form and its step checks, a map click in the form view, and the
 * overdraft, fee and toggle dialogs. A command that opens a dialog is started, its dialog is
 * answered through PrimaryAsync or Confirm, and the command's task is awaited last. Results are
 * read from the table, and Row looks each row up again on every call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using ObreNia.Desktop.Models.Api;
using ObreNia.Desktop.Services;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;
using ObreNia.Desktop.Views.Dialogs;

namespace ObreNia.Desktop.Tests;

public class RestaurantsTests
{
    private readonly AppServices _services = Demo.Services();

    private async Task<RestaurantsViewModel> OpenAsync()
    {
        var page = Assert.IsType<RestaurantsViewModel>(PageFactory.Create("restaurants", _services));
        await page.ActivateAsync();
        return page;
    }

    private static RestaurantRowViewModel Row(RestaurantsViewModel page, string name) =>
        page.Table.All.Single(r => r.Name == name);

    private T Dialog<T>() => Assert.IsType<T>(_services.Dialogs.Current);

    /// <summary>
    /// The cast to IAsyncRelayCommand lets the test await the dialog's own step or save; it throws
    /// if the primary command is not async.
    /// </summary>
    private static Task PrimaryAsync(DialogViewModel dialog) => ((IAsyncRelayCommand)dialog.PrimaryCommand!).ExecuteAsync(null);

    private void Confirm() => Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);

    [AvaloniaFact]
    public async Task List_loads_logos_searches_and_pages()
    {
        // Six stores are added through the API before the page is opened, so its first load
        // includes them.
        for (var i = 0; i < 6; i++)
            await _services.Api.CreateRestaurantAsync(new RestaurantRequest { BusinessName = $"Şube {i}", ContactPhone = "+905320000000" });
        var page = await OpenAsync();

        Assert.True(Row(page, "Lezzet Durağı").HasLogo);
        Assert.True(Row(page, "Kebapçı Mahir").NoLogo);
        Assert.True(page.Table.ShowPager);
        // There are 11 rows in all and one on the second page, so the first page holds ten.
        page.Table.NextPageCommand.Execute(null);
        Assert.Single(page.Table.Rows);

        // A lower-case search still finds the store, and the count text gives the shown and total
        // row counts.
        page.Table.Search = "pizza";
        Assert.Equal("Pizza Atölyesi", Assert.Single(page.Table.Rows).Name);
        Assert.Equal("1 / 11 kayıt", page.Table.CountText);
    }

    [Fact]
    public async Task Add_goes_through_the_three_steps_and_shows_the_new_store()
    {
        var page = await OpenAsync();
        var adding = page.AddCommand.ExecuteAsync(null);
        var form = Dialog<RestaurantFormDialogViewModel>();

        // Pressing on with an empty form stops at the first required field.
        await PrimaryAsync(form);
        Assert.Equal("Yetkili adı zorunludur.", form.Error);
        (form.ContactFirstName, form.ContactLastName, form.ContactEmail) = ("Ali", "Veli", "ali@ornek.com");
        (form.ContactPhone, form.Iban, form.Password) = ("0(532) 111 22 33", "TR33 0006 1005 1978 6457 8413 26", "parola123");
        // The phone and the IBAN were typed with spaces and punctuation, the way a person would
        // enter them.
        await PrimaryAsync(form);
        Assert.True(form.IsStep2);

        (form.BusinessName, form.TaxNumber) = ("Yeni Döner", "1234567890");
        form.Activities[0].IsSelected = true;
        await PrimaryAsync(form);
        Assert.True(form.IsStep3);

        form.SelectedProvince = form.Provinces.Single(x => x.Label == "Bursa");
        form.SelectedDistrict = form.Districts.Single(x => x.Label == "Mudanya");
        form.AddressLine = "Sahil Cad. No:5";
        await PrimaryAsync(form);
        // Province, district and address are not enough on their own; a map location is also
        // required.
        Assert.Equal("Haritadan geçerli bir işletme konumu seçmelisiniz.", form.Error);
        form.SetLocation(40.37, 28.88);
        await PrimaryAsync(form);
        await adding;

        Assert.Equal("Bursa / Mudanya", Row(page, "Yeni Döner").LocationText);

        // Its edit form comes back with what was saved.
        var editing = page.EditCommand.ExecuteAsync(Row(page, "Yeni Döner"));
        form = Dialog<RestaurantFormDialogViewModel>();
        // The reopened edit form shows the saved values, with the IBAN kept without the spaces it
        // was typed with.
        Assert.Equal(("Ali", "ali@ornek.com", "1234567890", "TR330006100519786457841326"),
            (form.ContactFirstName, form.ContactEmail, form.TaxNumber, form.Iban));
        Assert.Equal(("Sahil Cad. No:5", 40.37, 28.88), (form.AddressLine, form.Latitude, form.Longitude));
        form.CancelCommand.Execute(null);
        await editing;
    }

    [AvaloniaFact]
    public void A_click_on_the_map_in_step_three_picks_the_location()
    {
        // Step is set to 3 so the view shows the map without going through the earlier steps.
        var form = new RestaurantFormDialogViewModel(_services, null) { Step = 3 };
        var window = new Window { Width = 800, Height = 900, Content = new RestaurantFormDialogView { DataContext = form } };
        window.Show();
        var map = window.GetVisualDescendants().OfType<Mapsui.UI.Avalonia.MapControl>().Single();

        // The map's centre is converted from map coordinates into window coordinates, because the
        // headless mouse events are sent to the window.
        var centre = map.TranslatePoint(new Point(map.Bounds.Width / 2, map.Bounds.Height / 2), window)!.Value;
        window.MouseDown(centre, MouseButton.Left);
        window.MouseUp(centre, MouseButton.Left);

        Assert.True(form.HasLocation);
        // Only two decimal places are compared.
        Assert.Equal((40.19, 29.06), (Math.Round(form.Latitude, 2), Math.Round(form.Longitude, 2)));
        window.Close();
    }

    [Fact]
    public async Task Edit_opens_the_form_filled_and_saves_the_change()
    {
        var page = await OpenAsync();
        var editing = page.EditCommand.ExecuteAsync(Row(page, "Kebapçı Mahir"));
        var form = Dialog<RestaurantFormDialogViewModel>();

        // The form opens filled from the saved store, including its district and its first
        // activity.
        Assert.Equal("yetkili@ornek.com", form.ContactEmail);
        Assert.Equal("Osmangazi", form.SelectedDistrict?.Label);
        Assert.True(form.Activities[0].IsSelected);
        // Three presses are needed: to step 2, then with the new name to step 3, then the save.
        await PrimaryAsync(form);
        form.BusinessName = "Kebapçı Mahir Usta";
        await PrimaryAsync(form);
        await PrimaryAsync(form);
        await editing;

        // The renamed store keeps its district.
        Assert.Equal("Osmangazi", Row(page, "Kebapçı Mahir Usta").Restaurant.District);
    }

    [Fact]
    public async Task Step_validation_stops_each_step_with_its_message()
    {
        // Built directly with null, so the form starts empty. Step 1 is filled in except for the
        // IBAN.
        var form = new RestaurantFormDialogViewModel(_services, null)
        {
            ContactFirstName = "Ali", ContactLastName = "Veli", ContactEmail = "ali@ornek.com",
            ContactPhone = "05321112233", Password = "parola123",
        };
        await PrimaryAsync(form);
        Assert.Equal("Mağaza IBAN'ı zorunludur.", form.Error);
        form.Iban = "TR330006100519786457841326";
        await PrimaryAsync(form);

        (form.BusinessName, form.TaxNumber) = ("Yeni Döner", "1234567890");
        // With the second tax type the number must be a T.C. identity number: the ten-digit one is
        // refused and the eleven-digit one below is accepted.
        form.SelectedTaxType = form.TaxTypes[1];
        await PrimaryAsync(form);
        Assert.Equal("Geçerli bir T.C. kimlik numarası girilmelidir.", form.Error);
        form.TaxNumber = "10000000146";
        form.Activities[1].IsSelected = true;
        await PrimaryAsync(form);

        // Step 3 is pressed with nothing chosen, so the province check fails first.
        await PrimaryAsync(form);
        Assert.Equal("İl seçilmelidir.", form.Error);
        // The secondary command steps back and clears the error.
        form.SecondaryCommand.Execute(null);
        Assert.True(form.IsStep2);
        Assert.Null(form.Error);
    }

    [Fact]
    public async Task Overdraft_refuses_a_negative_limit_and_keeps_the_saved_one()
    {
        var page = await OpenAsync();
        var row = Row(page, "Burger Dükkanı");
        var opening = page.OverdraftCommand.ExecuteAsync(row);
        var dialog = Dialog<OverdraftDialogViewModel>();
        dialog.LimitText = "-10";
        // A negative limit leaves the dialog open with its message.
        await PrimaryAsync(dialog);
        Assert.Equal("Veresiye limiti negatif olamaz.", dialog.Error);
        (dialog.LimitText, dialog.FreeService) = ("750,5", true);
        await PrimaryAsync(dialog);
        await opening;

        opening = page.OverdraftCommand.ExecuteAsync(row);
        dialog = Dialog<OverdraftDialogViewModel>();
        // The comma decimal and the free service flag come back as they were saved.
        Assert.Equal(("750,5", true), (dialog.LimitText, dialog.FreeService));
        dialog.CancelCommand.Execute(null);
        await opening;
    }

    [Fact]
    public async Task Fee_refuses_an_invalid_amount_and_shows_the_saved_one()
    {
        var page = await OpenAsync();
        var saving = page.FeeCommand.ExecuteAsync(Row(page, "Burger Dükkanı"));
        var dialog = Dialog<RestaurantFeeDialogViewModel>();
        dialog.AmountText = "on beş";
        await PrimaryAsync(dialog);
        // Text that is not a number is refused.
        Assert.Equal("Geçerli bir ücret tutarı girin.", dialog.Error);
        dialog.AmountText = "45,5";
        await PrimaryAsync(dialog);
        await saving;

        // The row's fee text uses the same format as Format.Money.
        Assert.Equal(Format.Money(45.5m), Row(page, "Burger Dükkanı").FeeText);
    }

    [Theory]
    [InlineData("active")]
    [InlineData("own-courier")]
    [InlineData("pool")]
    public async Task Each_row_toggle_shows_in_the_list_after(string job)
    {
        var page = await OpenAsync();
        // Each case picks the command for one row flag. After the confirm, that flag on the row,
        // looked up again, must be false.
        var command = job switch
        {
            "active" => page.ToggleActiveCommand,
            "own-courier" => page.ToggleOwnCourierCommand,
            _ => page.ToggleAutoDispatchCommand,
        };
        var toggling = command.ExecuteAsync(Row(page, "Lezzet Durağı"));
        Confirm();
        await toggling;

        var row = Row(page, "Lezzet Durağı");
        Assert.False(job switch { "active" => row.IsActive, "own-courier" => row.OwnCourierAllowed, _ => row.AutoDispatch });
    }

    [Fact]
    public async Task Pool_opens_and_closes_for_all_stores()
    {
        var page = await OpenAsync();
        // Closing the pool for all stores takes a single confirm, and every row then shows it as
        // closed.
        var closing = page.DisableAllCommand.ExecuteAsync(null);
        Confirm();
        await closing;
        Assert.All(page.Table.All, r => Assert.Equal("Kapalı", r.AutoText));

        // Opening it again turns auto dispatch on for every row.
        var opening = page.EnableAllCommand.ExecuteAsync(null);
        Confirm();
        await opening;
        Assert.All(page.Table.All, r => Assert.True(r.AutoDispatch));
    }
}
