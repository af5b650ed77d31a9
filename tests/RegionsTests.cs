/*
 * Drives the work plan page and its dialogs over demo services, then reads the results back
 * through the API or the page rows. A command that opens a dialog is started without awaiting. The
 * dialog is then taken as the dialog service's current one, filled in and answered, and only after
 * that is the command's task awaited. Confirm answers the yes/no dialogs that closing, removing
 * and clearing ask for.
 */
using Avalonia.Headless.XUnit;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

/// <summary>Work plan page (Çalışma Planım), its pricing, surcharge and bad-weather dialogs.</summary>
public class RegionsTests
{
    /// <summary>
    /// xUnit creates a new instance of the class for each test, so each test starts from its own
    /// demo data.
    /// </summary>
    private readonly AppServices _services = Demo.Services();

    private async Task<RegionsViewModel> OpenAsync()
    {
        var page = (RegionsViewModel)PageFactory.Create("regions", _services);
        await page.ActivateAsync();
        return page;
    }

    /// <summary>
    /// Fails the test unless the dialog now shown is of type T, and returns it typed.
    /// </summary>
    private T Dialog<T>() => Assert.IsType<T>(_services.Dialogs.Current);

    private void Confirm() => Dialog<ConfirmDialogViewModel>().PrimaryCommand!.Execute(null);

    private DistrictRowViewModel Row(RegionsViewModel page, string district) => page.Districts.Single(x => x.District == district);

    /// <summary>
    /// Reads the regions through the API, so assertions check what was stored rather than what the
    /// page shows.
    /// </summary>
    private async Task<List<Models.Api.RegionPricingDto>> RegionsAsync() => (await _services.Api.GetRegionsAsync()).Value!;

    [AvaloniaFact]
    public async Task Capacity_outside_1_to_12_is_refused_and_a_value_inside_is_saved()
    {
        var page = await OpenAsync();

        // 13 is one above the top of the allowed 1 to 12 range, so the save is refused with the
        // page's capacity error.
        page.CapacityInput = 13;
        await page.SaveCapacityCommand.ExecuteAsync(null);
        Assert.Equal("Kurye kapasitesi 1 ile 12 arasında olmalıdır.", page.CapacityError);

        page.CapacityInput = 8;
        await page.SaveCapacityCommand.ExecuteAsync(null);
        Assert.False(page.HasCapacityError);
        // The capacity is read back through the API to prove that 8 was stored.
        Assert.Equal(8, (await _services.Api.GetCapacityAsync()).Value);
    }

    [AvaloniaFact]
    public async Task A_district_is_added_whole_or_with_neighbourhoods_its_neighbourhoods_chosen_and_removed()
    {
        var page = await OpenAsync();

        var adding = page.AddRegionCommand.ExecuteAsync(null);
        var add = Dialog<AddRegionDialogViewModel>();
        add.SelectedProvince = add.Provinces.Single(x => x.Label == "İstanbul");
        add.SelectedDistrict = add.Districts.Single(x => x.Label == "Kadıköy");
        add.PrimaryCommand!.Execute(null);
        await adding;
        // With no neighbourhood ticked, the district is added whole.
        Assert.Equal("Tüm ilçe", Row(page, "Kadıköy").ScopeText);

        adding = page.AddRegionCommand.ExecuteAsync(null);
        add = Dialog<AddRegionDialogViewModel>();
        add.SelectedProvince = add.Provinces.Single(x => x.Label == "İstanbul");
        // A district already on the plan is no longer offered when the same province is chosen
        // again.
        Assert.DoesNotContain(add.Districts, x => x.Label == "Kadıköy");
        add.SelectedDistrict = add.Districts.Single(x => x.Label == "Beşiktaş");
        // Ticking one neighbourhood makes the row report a count instead of the whole district.
        add.FilteredNeighborhoods[0].IsSelected = true;
        add.PrimaryCommand!.Execute(null);
        await adding;
        Assert.Equal("1 mahalle", Row(page, "Beşiktaş").ScopeText);

        var choosing = page.SelectNeighborhoodsCommand.ExecuteAsync(Row(page, "Kadıköy"));
        var choose = Dialog<AddRegionDialogViewModel>();
        // The dialog opened for an existing row keeps its province and district fixed, so only
        // neighbourhoods can change.
        Assert.False(choose.IsLocationSelectable);
        choose.SelectAllCommand.Execute(null);
        choose.PrimaryCommand!.Execute(null);
        await choosing;
        // After select all, the row's count equals every neighbourhood the dialog listed.
        Assert.Equal($"{choose.FilteredNeighborhoods.Count} mahalle", Row(page, "Kadıköy").ScopeText);

        var removing = page.RemoveCommand.ExecuteAsync(Row(page, "Kadıköy"));
        Confirm();
        await removing;
        Assert.DoesNotContain(page.Districts, x => x.District == "Kadıköy");
    }

    [AvaloniaFact]
    public async Task A_districts_order_pool_is_closed_after_its_confirm()
    {
        var page = await OpenAsync();

        // Closing the pool asks for a confirm first. After it, the row shows as closed and its
        // action text offers to reopen it.
        var closing = page.ToggleIntakeCommand.ExecuteAsync(Row(page, "Nilüfer"));
        Confirm();
        await closing;

        Assert.True(Row(page, "Nilüfer").IsClosed);
        Assert.Equal("Havuzu Aç", Row(page, "Nilüfer").IntakeActionText);
    }

    /// <summary>
    /// Opens the general rule dialog, lets the caller fill it and saves. The null Error check runs
    /// before the await, so a refused form fails the test at that point.
    /// </summary>
    private async Task SaveGeneralRuleAsync(RegionsViewModel page, Action<PricingRuleDialogViewModel> fill)
    {
        var saving = page.GeneralRuleCommand.ExecuteAsync(null);
        var dialog = Dialog<PricingRuleDialogViewModel>();
        fill(dialog);
        dialog.PrimaryCommand!.Execute(null);
        Assert.Null(dialog.Error);
        await saving;
    }

    [AvaloniaFact]
    public async Task The_general_rule_saves_each_pricing_model_with_the_values_entered()
    {
        var page = await OpenAsync();

        await SaveGeneralRuleAsync(page, d => { d.ModelPackage = true; d.BulkPackageText = "40"; d.BulkRestaurantText = "5"; });
        // Every region gets the same rule: model 1, with 40 per package and 5 charged to the
        // restaurant.
        Assert.All(await RegionsAsync(), r => Assert.Equal((1, 40m, 5m), (r.PricingModel!.Value, r.FeeAmount!.Value, r.RestaurantFeeAmount)));

        // The comma is read as the decimal separator, so "7,5" is saved as 7.5 per km, with fixed
        // kilometre pricing and a base fee of 20.
        await SaveGeneralRuleAsync(page, d => { d.ModelPerKm = true; d.KmFixed = true; d.BulkKmText = "7,5"; d.BulkPackageText = "20"; });
        Assert.All(await RegionsAsync(), r => Assert.Equal((2, 7.5m, 1, 20m), (r.PricingModel!.Value, r.FeeAmount!.Value, r.KilometerPricing, r.BaseFeeAmount)));

        await SaveGeneralRuleAsync(page, d =>
        {
            d.KmDynamicChoice = true;
            d.AddTierCommand.Execute(null);
            d.AddTierCommand.Execute(null);
            // The saved list below has three tiers, so the dialog held four before the fourth was
            // removed. The last tier has no upper limit, which prints as an empty value and gives
            // ":90".
            d.Tiers[3].RemoveCommand.Execute(null);
            (d.Tiers[0].UpToText, d.Tiers[0].FeeText) = ("3", "50");
            (d.Tiers[1].UpToText, d.Tiers[1].FeeText) = ("6", "70");
            d.Tiers[2].FeeText = "90";
        });
        Assert.All(await RegionsAsync(), r => Assert.Equal("3:50,6:70,:90",
            string.Join(",", r.Tiers!.Select(t => $"{t.UpToKilometers}:{t.FeeAmount}"))));

        // The salary model is checked through the salary plans rather than the regions: each plan
        // must have period 2 and amount 5000.
        await SaveGeneralRuleAsync(page, d => { d.ModelSalary = true; d.SalaryWeekly = true; d.SalaryAmountText = "5000"; });
        var plans = (await _services.Api.ListSalaryPlansAsync()).Value!;
        Assert.NotEmpty(plans);
        Assert.All(plans, p => Assert.Equal((2, 5000m), (p.Period, p.Amount)));
    }

    [AvaloniaFact]
    public async Task A_districts_prices_are_saved_and_a_rule_is_cleared()
    {
        var page = await OpenAsync();

        var editing = page.EditPricesCommand.ExecuteAsync(Row(page, "Nilüfer"));
        var dialog = Dialog<PricingRuleDialogViewModel>();
        // Editing one district's prices opens the rule dialog locked to its type, showing a
        // package table with rows.
        Assert.True(dialog.IsTypeLocked && dialog.TablePackage && dialog.HasRows);
        dialog.AllSelected = true;
        dialog.BulkPackageText = "55";
        // A bulk value reaches only the selected rows when applied, which is why every row is
        // selected first.
        dialog.ApplyBulkCommand.Execute(null);
        dialog.PrimaryCommand!.Execute(null);
        await editing;
        Assert.Equal(55m, (await RegionsAsync()).Single(r => r.District == "Nilüfer").FeeAmount);

        var clearing = page.GeneralRuleCommand.ExecuteAsync(null);
        // The tertiary command clears the general rule after a confirm. Every region is then left
        // without a model, and the page counts each district as missing a rule.
        Dialog<PricingRuleDialogViewModel>().TertiaryCommand!.Execute(null);
        Confirm();
        await clearing;
        Assert.All(await RegionsAsync(), r => Assert.Null(r.PricingModel));
        Assert.Equal(page.Districts.Count, page.MissingRuleCount);
    }

    [AvaloniaFact]
    public async Task A_twenty_first_tier_is_refused_with_its_message()
    {
        var page = await OpenAsync();
        // The task is discarded because the dialog stays open to the end of the test.
        _ = page.GeneralRuleCommand.ExecuteAsync(null);
        var dialog = Dialog<PricingRuleDialogViewModel>();
        dialog.KmDynamicChoice = true;

        while (dialog.CanAddTier) dialog.AddTierCommand.Execute(null);
        // The loop above adds tiers until CanAddTier turns false. This extra add is refused,
        // leaving 20 tiers and setting the message.
        dialog.AddTierCommand.Execute(null);

        Assert.Equal(20, dialog.Tiers.Count);
        Assert.Equal("En fazla 20 kademe tanımlanabilir.", dialog.Error);
    }

    [AvaloniaFact]
    public async Task A_negative_surcharge_is_refused_and_a_positive_one_saved()
    {
        var page = await OpenAsync();

        var editing = page.EditSurchargeCommand.ExecuteAsync(Row(page, "Mudanya"));
        var dialog = Dialog<SurchargeDialogViewModel>();
        dialog.AmountText = "-5";
        dialog.PrimaryCommand!.Execute(null);
        // A refused amount leaves the same dialog open with its error, so that dialog is corrected
        // and saved.
        Assert.Equal("İlave ücret negatif olamaz.", dialog.Error);

        dialog.AmountText = "15";
        dialog.PrimaryCommand!.Execute(null);
        await editing;
        Assert.Equal(15m, (await RegionsAsync()).Single(r => r.District == "Mudanya").BadWeatherSurcharge);
        // The saved surcharge is checked both through the API and through the row's flag.
        Assert.True(Row(page, "Mudanya").HasSurcharge);
    }

    [AvaloniaFact]
    public async Task Bad_weather_mode_goes_on_from_the_page_and_off_from_the_header_and_both_follow()
    {
        using var shell = Demo.Shell();
        shell.NavigateCommand.Execute("regions");
        var page = Assert.IsType<RegionsViewModel>(shell.CurrentPage);

        // Turning the mode on takes two dialogs. The bad weather dialog's primary command opens a
        // confirm on top of it. After the confirm, the first dialog stays open and shows the mode
        // as active until it is cancelled.
        var opening = page.OpenBadWeatherCommand.ExecuteAsync(null);
        var dialog = Assert.IsType<BadWeatherDialogViewModel>(shell.Services.Dialogs.Current);
        dialog.PrimaryCommand!.Execute(null);
        Assert.IsType<ConfirmDialogViewModel>(shell.Services.Dialogs.Current).PrimaryCommand!.Execute(null);
        Assert.True(dialog.IsActive);
        dialog.CancelCommand.Execute(null);
        await opening;
        Assert.True(page.BadWeatherActive);
        Assert.True(shell.BadWeatherActive);

        // The same steps started from the shell header turn the mode off, and the page, still the
        // current one, follows.
        opening = shell.OpenBadWeatherCommand.ExecuteAsync(null);
        dialog = Assert.IsType<BadWeatherDialogViewModel>(shell.Services.Dialogs.Current);
        dialog.PrimaryCommand!.Execute(null);
        Assert.IsType<ConfirmDialogViewModel>(shell.Services.Dialogs.Current).PrimaryCommand!.Execute(null);
        dialog.CancelCommand.Execute(null);
        await opening;
        Assert.False(shell.BadWeatherActive);
        Assert.False(page.BadWeatherActive);
    }
}
