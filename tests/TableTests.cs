/*
 * Checks that a TableViewModel search matches rows regardless of letter case and Turkish
 * diacritics or dotted and dotless i.
 */
using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.Tests;

public class TableTests
{
    [Fact]
    public void Search_ignores_case_and_turkish_letters()
    {
        var table = new TableViewModel<string>(x => x);
        table.SetItems(["Özlüce Mah.", "Işık Cad.", "Görükle"]);

        table.Search = "ozluce";
        Assert.Equal(["Özlüce Mah."], table.Rows);
        table.Search = "ISIK";
        Assert.Equal(["Işık Cad."], table.Rows);
    }
}
