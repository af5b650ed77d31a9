/*
 * Exercises the couriers page against the in-memory DemoPanelApi under the headless Avalonia
 * runner. It covers paging and search, the three-step add form and its per-step validation, an
 * edit filled from the saved detail, deactivation and deletion through confirm dialogs, refusal to
 * deactivate a courier with a package on the road, and downloading a criminal record to a
 * temporary file. Page builds the page through PageFactory and activates it so its rows are
 * loaded, and Row then looks a row up by full name.
 */
using Avalonia.Headless.XUnit;
using ObreNia.Desktop.Services.Api;
using ObreNia.Desktop.ViewModels.Common;
using ObreNia.Desktop.ViewModels.Dialogs;
using ObreNia.Desktop.ViewModels.Pages;

namespace ObreNia.Desktop.Tests;

public class CouriersTests
{
    private static async Task<CouriersViewModel> Page(AppServices services)
    {
        var page = (CouriersViewModel)PageFactory.Create("couriers", services);
        await page.ActivateAsync();
        return page;
    }

    /// <summary>
    /// Single throws when no row or more than one row has the name, so a rename or removal that did
    /// not happen fails the test.
    /// </summary>
    private static CourierRowViewModel Row(CouriersViewModel page, string name) => page.Table.All.Single(r => r.Name == name);

    [AvaloniaFact]
    public async Task The_list_searches_and_pages()
    {
        var api = new DemoPanelApi();
        // Five added couriers plus the demo's own give eleven records: ten on page one, one on
        // page two, and 11 as the total in the count text.
        for (int i = 0; i < 5; i++)
            await api.CreateCourierAsync(new CourierForm { FirstName = "Yeni", LastName = "Kurye " + i, Phone = "532000990" + i });
        var page = await Page(PickedFiles.Services(api));

        Assert.Equal(10, page.Table.Rows.Count);
        Assert.Equal("1 / 2", page.Table.PageText);
        page.Table.NextPageCommand.Execute(null);
        Assert.Single(page.Table.Rows);

        // Lowercase input still finds the capitalised name. The count text then shows the one
        // match out of the 11 records.
        page.Table.Search = "ayşe";
        Assert.Equal("Ayşe Demir", Assert.Single(page.Table.Rows).Name);
        Assert.Equal("1 / 11 kayıt", page.Table.CountText);
    }

    [AvaloniaFact]
    public async Task A_courier_is_added_through_the_three_steps()
    {
        var services = PickedFiles.Services();
        var page = await Page(services);
        // AddCommand waits on its form dialog, so it is started, the form is driven through
        // Dialogs.Current, and the command is awaited at the end.
        var adding = page.AddCommand.ExecuteAsync(null);
        var form = Assert.IsType<CourierFormDialogViewModel>(services.Dialogs.Current);

        // The first submit is left empty, so step 1 stops on the first-name error.
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.Equal("Ad zorunludur.", form.Error);
        form.FirstName = "Deniz";
        form.LastName = "Koç";
        // The phone is typed with parentheses and spaces, and step 1 accepts it in that form.
        form.Phone = "0(533) 111 22 33";
        form.SelectedBlood = form.BloodOptions[0];
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.True(form.IsStep2);

        // This number differs from the one accepted below only in its last digit, and step 2
        // refuses it. The IBAN below is refused in the same way until its last digit changes.
        form.Tckn = "10000000147";
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.Equal("Geçerli bir T.C. kimlik numarası girilmelidir.", form.Error);
        form.Tckn = "10000000146";
        form.Iban = "TR33 0006 1005 1978 6457 8413 27";
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.Equal("Geçerli bir Türkiye IBAN'ı girilmelidir.", form.Error);
        form.Iban = "TR33 0006 1005 1978 6457 8413 26";
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.True(form.IsStep3);

        // Step 3 takes the picked file as the criminal record. Here it is three bytes under a .pdf
        // name.
        PickedFiles.Next = ("sicil.pdf", [1, 2, 3]);
        await form.PickCriminalRecordCommand.ExecuteAsync(null);
        await PickedFiles.RunAsync(form.PrimaryCommand!);
        await adding;

        Assert.Null(services.Dialogs.Current);
        // The dialog has closed, and the new row reports the criminal record that was attached in
        // step 3.
        Assert.True(Row(page, "Deniz Koç").HasCriminalRecord);

        // Its edit form comes back with the number (masked) and IBAN that were saved.
        var editing = page.EditCommand.ExecuteAsync(Row(page, "Deniz Koç"));
        form = Assert.IsType<CourierFormDialogViewModel>(services.Dialogs.Current);
        // The identity number comes back keeping only its first three and last two digits, and the
        // IBAN comes back without the spaces it was typed with.
        Assert.Equal(("100*****46", "TR330006100519786457841326"), (form.Tckn, form.Iban));
        // Cancelling closes the form, which lets the pending edit command finish.
        form.CancelCommand.Execute(null);
        await editing;
    }

    [AvaloniaFact]
    public async Task An_edit_opens_filled_from_the_detail_and_saves()
    {
        var services = PickedFiles.Services();
        var page = await Page(services);
        var editing = page.EditCommand.ExecuteAsync(Row(page, "Emre Kaya"));
        var form = Assert.IsType<CourierFormDialogViewModel>(services.Dialogs.Current);
        // Opening the form fills it from the courier's detail, with the identity number already
        // masked.
        Assert.Equal(("Emre", "Kaya", "123*****45"), (form.FirstName, form.LastName, form.Tckn));

        form.LastName = "Kayalı";
        // Three primary presses pass all three steps and save. The masked number, left as it was,
        // passes step 2.
        for (int i = 0; i < 3; i++) await PickedFiles.RunAsync(form.PrimaryCommand!);
        Assert.Null(form.Error);
        await editing;

        // No file was picked during the edit, yet the renamed row still reports a licence front.
        Assert.True(Row(page, "Emre Kayalı").HasLicenseFront);
    }

    [AvaloniaFact]
    public async Task Deactivate_and_delete_go_through_their_confirms()
    {
        var services = PickedFiles.Services();
        var page = await Page(services);

        var toggling = page.ToggleActiveCommand.ExecuteAsync(Row(page, "Mert Yıldız"));
        // The toggle first asks for confirmation with the deactivate title. Confirming it turns
        // the status text to passive.
        Assert.Equal("Kurye pasife alınsın mı?", services.Dialogs.Current!.Title);
        await PickedFiles.RunAsync(services.Dialogs.Current.PrimaryCommand!);
        await toggling;
        Assert.Equal("Pasif", Row(page, "Mert Yıldız").StatusText);

        var deleting = page.DeleteCommand.ExecuteAsync(Row(page, "Mert Yıldız"));
        // Delete has its own confirm, and accepting it removes the row from Table.All.
        await PickedFiles.RunAsync(services.Dialogs.Current!.PrimaryCommand!);
        await deleting;
        Assert.DoesNotContain(page.Table.All, r => r.Name == "Mert Yıldız");
    }

    [AvaloniaFact]
    public async Task A_courier_with_a_package_on_the_road_is_not_deactivated()
    {
        var services = PickedFiles.Services();
        var page = await Page(services);
        // This courier has a package on the road, so even after the confirm the status stays
        // active and an error toast is shown.
        var toggling = page.ToggleActiveCommand.ExecuteAsync(Row(page, "Emre Kaya"));
        await PickedFiles.RunAsync(services.Dialogs.Current!.PrimaryCommand!);
        await toggling;

        Assert.Equal("Aktif", Row(page, "Emre Kaya").StatusText);
        Assert.Contains(services.Toasts.Items, t => t.Kind == ToastKind.Error);
    }

    [AvaloniaFact]
    public async Task A_criminal_record_is_downloaded_to_a_temporary_file_and_opened()
    {
        var services = PickedFiles.Services();
        var page = await Page(services);
        // Write times are later compared against a second before this moment, which allows for
        // coarse file timestamps while skipping files left by earlier runs.
        var before = DateTime.UtcNow;
        // With no opener on PATH nothing is launched: the file is written and the user told it did not open.
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", "");
        try { await page.OpenCriminalRecordCommand.ExecuteAsync(Row(page, "Emre Kaya")); }
        finally { Environment.SetEnvironmentVariable("PATH", path); }

        // The only toast is the one saying the document could not be opened.
        Assert.Equal("Belge açılamadı", Assert.Single(services.Toasts.Items).Title);

        // The file is searched for by its name built from the courier and the document kind, in
        // every folder under the temp subfolder, and only the one written during this run is
        // taken.
        var written = Directory.GetFiles(Path.Combine(Path.GetTempPath(), "ObreNia"), "Emre Kaya-criminal-record.pdf", SearchOption.AllDirectories)
            .Single(f => File.GetLastWriteTimeUtc(f) >= before.AddSeconds(-1));
        // The file holds the downloaded document itself, whose text starts with the %PDF
        // signature.
        Assert.StartsWith("%PDF", File.ReadAllText(written));
    }

    /// <summary>
    /// Each case fills the form correctly except for one field and expects that field's error while
    /// the form stays on its step. A landline phone fails step 1. A four-digit identity number or
    /// 61 years of experience fails step 2.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(1, "phone", "Telefon numarası 0(5xx) xxx xx xx biçiminde olmalıdır.")]
    [InlineData(2, "1234", "T.C. kimlik numarası 11 haneli olmalıdır.")]
    [InlineData(2, "61", "Deneyim 0 ile 60 yıl arasında olmalıdır.")]
    public async Task Each_step_stops_on_its_first_wrong_field(int step, string wrong, string message)
    {
        var form = new CourierFormDialogViewModel(PickedFiles.Services())
        {
            FirstName = "Deniz", LastName = "Koç", Phone = wrong == "phone" ? "0212 111 22 33" : "05331112233",
        };
        form.SelectedBlood = form.BloodOptions[1];
        if (step == 2)
        {
            // In the step-2 cases, one press first passes step 1, and only then is the wrong field
            // set.
            await PickedFiles.RunAsync(form.PrimaryCommand!);
            if (wrong == "61") form.ExperienceText = wrong; else form.Tckn = wrong;
        }

        await PickedFiles.RunAsync(form.PrimaryCommand!);

        Assert.Equal(message, form.Error);
        // Step shows that the failing press did not move the form forward.
        Assert.Equal(step, form.Step);
    }
}
