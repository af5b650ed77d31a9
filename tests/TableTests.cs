using ObreNia.Desktop.ViewModels.Common;

namespace ObreNia.Desktop.Tests;

public class TableTests
{
    [Fact]
    public void Search_ignores_case_and_turkish_letters_and_pages_the_matches()
    {
        var table = new TableViewModel<string>(x => x, pageSize: 2);
        table.SetItems(["Özlüce Mah.", "Işık Cad.", "Büyük Çarşı", "Görükle", "Ozan Sk."]);
        Assert.Equal("1 / 3", table.PageText);

        table.Search = "ozluce";
        Assert.Equal(["Özlüce Mah."], table.Rows);
        table.Search = "ISIK";
        Assert.Equal(["Işık Cad."], table.Rows);
        table.Search = "buyuk carsi";
        Assert.Equal(["Büyük Çarşı"], table.Rows);
        table.Search = "oz";
        Assert.Equal("2 / 5 kayıt", table.CountText);
    }
}
