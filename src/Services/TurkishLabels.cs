/*
 * Maps numeric codes from the API models to the Turkish text shown on screen, and summarizes
 * regional pricing rules. Most mappings fall back to a default label for codes they do not list,
 * so unexpected server values still display. BloodGroups and LicenseClasses are fixed lists.
 */
using ObreNia.Desktop.Models.Api;

namespace ObreNia.Desktop.Services;

/// <summary>Ekranda gösterilen ifadelerin Türkçe karşılıkları.</summary>
public static class TurkishLabels
{
    public static string OrderStatus(int status)=>status switch
    {
        1=>"Alındı",2=>"Hazırlanıyor",3=>"Kurye Havuzunda",4=>"Kuryeye Atandı",
        5=>"Yolda",6=>"Teslim Edildi",7=>"İptal Edildi",8=>"Mağazada",_=>"Bilinmiyor"
    };

    public static string Provider(int provider)=>provider switch
    {
        1=>"Manuel",2=>"Trendyol",3=>"Getir",4=>"Yemeksepeti",5=>"Migros Yemek",6=>"Uber Eats",_=>"Diğer"
    };

    public static string ApplicationStatus(int status)=>status switch
    {
        0=>"Silindi",1=>"Beklemede",2=>"Pasif",3=>"Reddedildi",4=>"Aktif",_=>"Bilinmiyor"
    };

    /// <summary>
    /// Any value other than 2, including 0 or unknown codes, is shown as a motorcycle courier.
    /// </summary>
    public static string Vehicle(int vehicle)=>vehicle==2?"Arabalı kurye":"Motor kurye";

    public static string RuleSummary(RegionPricingDto rule)
    {var amount=Format.Money(rule.FeeAmount??0m);
     // Per-kilometre rules (model 2) with kilometre pricing 2 show no amount.
     if(rule.PricingModel==2&&rule.KilometerPricing==2)return"Kilometre Başı · Dinamik";
     // Other per-kilometre rules show an optional base fee before the rate, for example base 20
     // and fee 5 giving the money-formatted "20 + 5/km"; any other model shows its name and the
     // fee.
     return rule.PricingModel==2?"Kilometre Başı · "+(rule.BaseFeeAmount>0?Format.Money(rule.BaseFeeAmount)+" + ":"")+amount+"/km":PricingModel(rule.PricingModel)+" · "+amount;}
    /// <summary>
    /// Any code other than 1 or 2, including 0, is shown as monthly.
    /// </summary>
    public static string SalaryPeriod(int period)=>period switch
    {
        1=>"Günlük",
        2=>"Haftalık",
        _=>"Aylık"
    };

    public static string PricingModel(int? model)=>model switch
    {
        1=>"Paket Başı Ücret",2=>"Kilometre Başı Ücret",3=>"Sabit Ücret (eski)",_=>"Kural tanımlı değil"
    };

    public static string TopUpStatus(int status)=>status switch
    {
        1=>"Transfer Bekleniyor",2=>"Kontrol Bekliyor",3=>"Kontör Yüklendi",4=>"Reddedildi",5=>"İptal Edildi",_=>"Bilinmiyor"
    };

    public static string RejectReason(int? reason)=>reason switch
    {
        1=>"Ödeme bulunamadı",2=>"Tutar eksik",3=>"Tutar eşleşmedi",4=>"Açıklamada referans kodu belirtilmemiş",
        5=>"Gönderici firma adıyla eşleşmiyor",6=>"Yanlış banka hesabına gönderilmiş",7=>"Diğer",_=>"Bilinmiyor"
    };

    /// <summary>
    /// For a null or unlisted code, FirstOrDefault returns a default tuple whose Name is null, so
    /// the dash is shown.
    /// </summary>
    public static string BloodGroup(int? group)=>BloodGroups.FirstOrDefault(x=>x.Value==group).Name??"—";

    public static readonly IReadOnlyList<(int Value,string Name)> BloodGroups=
    [
        (1,"A Rh+"),(2,"A Rh-"),(3,"B Rh+"),(4,"B Rh-"),(5,"AB Rh+"),(6,"AB Rh-"),(7,"0 Rh+"),(8,"0 Rh-")
    ];

    public static readonly IReadOnlyList<string> LicenseClasses=
    [
        "A1","A2","A","B1","B","BE","C1","C1E","C","CE","D1","D1E","D","DE","F","M","G"
    ];
}
