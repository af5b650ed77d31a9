/*
 * Turns restaurant and courier report data into table rows of plain objects, and wraps HTML
 * fragments into a printable page. RestaurantRows and CourierDetailRows each start with a header
 * row. For each entity they then add its order rows, a subtotal row and optional extra rows, and
 * they finish with one grand-total row summed from the entity totals. Kpi, Heading and Table build
 * HTML-encoded fragments. Callers join these fragments and pass them as bodyHtml to PrintPage,
 * which adds the styles and a script that opens the print dialog.
 */
using System.Globalization; using System.Net; using System.Text;
using ObreNia.Desktop.Models.Api;
namespace ObreNia.Desktop.Services;

/// <summary>Rapor tablolarının satırlarını ve yazdırılabilir HTML rapor sayfasını üretir.</summary>
public sealed class ReportBuilder
{
 /// <summary>
 /// Culture used by Minutes, so 12.345 becomes "12,3" with a comma as the decimal separator.
 /// </summary>
 static readonly CultureInfo Tr = CultureInfo.GetCultureInfo("tr-TR");

    public IReadOnlyList<IReadOnlyList<object>> RestaurantRows(IEnumerable<RestaurantReportDto> restaurants)
    {
        // Header row; later rows keep this column order, with totals placed under the kilometre
        // and fee columns.
        var rows=new List<IReadOnlyList<object>>{new object[]{"Mağaza","Teslim Zamanı","Adres","Kilometre (km)","Paket Ücreti (₺)"}};
        // Grand totals add each restaurant's own total fields rather than recomputing from the
        // order rows.
        int packageCount=0;decimal totalKm=0,totalPayout=0;
        foreach(var restaurant in restaurants)
        {
            // A null kilometre or fee shows a pending text instead of an empty cell; the cast to
            // object lets a decimal and a string share the ?? expression.
            foreach(var order in restaurant.Orders)
                rows.Add(new object[]{restaurant.RestaurantName,Format.DateTime(order.DeliveredAtUtc),order.DeliveryAddress,(object?)order.Kilometers??"Hesaplanıyor",(object?)order.PackageFee??"Hesaplanıyor"});
            rows.Add(new object[]{restaurant.RestaurantName+" Toplamı",$"{restaurant.DeliveredCount} paket","",restaurant.TotalKilometers,restaurant.TotalPayout});
            // The charged-amount row appears only for a positive amount and is not added to any
            // grand total.
            if(restaurant.ChargedAmount>0)rows.Add(new object[]{restaurant.RestaurantName+" Alınan Ücret","","","",restaurant.ChargedAmount});
            packageCount+=restaurant.DeliveredCount;totalKm+=restaurant.TotalKilometers;totalPayout+=restaurant.TotalPayout;
        }
        // Example: restaurants with 3 and 5 delivered packages give a final row reading "8 paket",
        // with their kilometre and payout totals added.
        rows.Add(new object[]{"GENEL TOPLAM",$"{packageCount} paket","",totalKm,totalPayout});return rows;
    }

    public IReadOnlyList<IReadOnlyList<object>> CourierDetailRows(IEnumerable<CourierDetailReportDto> couriers)
    {
        var rows=new List<IReadOnlyList<object>>{new object[]{"Kurye","Sipariş Açılışı","Kabul","Restorana Varış","Teslim Alma","Teslim","Adres","Kilometre (km)","Paket Ücreti (₺)"}};
        int packageCount=0;decimal totalKm=0,totalSalary=0;
        foreach(var courier in couriers)
        {
            foreach(var order in courier.Orders)
                rows.Add(new object[]{courier.CourierName,Format.DateTime(order.OrderOpenedAtUtc),Time(order.AcceptedAtUtc),Time(order.ArrivedAtRestaurantAtUtc),Time(order.PickedUpAtUtc),Format.DateTime(order.DeliveredAtUtc),order.DeliveryAddress,(object?)order.Kilometers??"Hesaplanıyor",(object?)order.PackageFee??"Hesaplanıyor"});
            rows.Add(new object[]{courier.CourierName+" Toplamı",$"{courier.DeliveredCount} paket","","","","","",courier.TotalKilometers,courier.TotalPayout});
            // Salary rows are listed only when positive and, like shift and login rows, are not
            // counted in the grand total.
            if(courier.SalaryAmount>0)rows.Add(new object[]{courier.CourierName+" Maaş","","","","","","","",courier.SalaryAmount});
            // Shift rows fill only five of the nine columns, so consumers cannot assume every row
            // matches the header length.
            foreach(var shift in courier.Shifts)rows.Add(new object[]{courier.CourierName+" Vardiyası",Format.Date(shift.WorkDate),$"{shift.StartTime:HH\\:mm}-{shift.EndTime:HH\\:mm}",shift.Status,shift.CheckedInAtUtc is {} ci?Format.DateTime(ci):"-"});
            // The login row packs first and last login, login count and four average step
            // durations into the time columns.
            rows.Add(new object[]{courier.CourierName+" Uygulama Girişleri",courier.FirstLoginAtUtc is {} first?Format.DateTime(first):"-",courier.LastLoginAtUtc is {} last?Format.DateTime(last):"-",$"{courier.LoginCount} giriş",Minutes(courier.AverageAcceptToArrivalMinutes),Minutes(courier.AverageArrivalToPickupMinutes),Minutes(courier.AveragePickupToDeliveryMinutes),Minutes(courier.AverageOpenToDeliveryMinutes)});
            // The last column's grand total adds each courier's TotalPayout, not SalaryAmount.
            packageCount+=courier.DeliveredCount;totalKm+=courier.TotalKilometers;totalSalary+=courier.TotalPayout;
        }
        rows.Add(new object[]{"GENEL TOPLAM",$"{packageCount} paket","","","","","",totalKm,totalSalary});return rows;
    }

    /// <summary>
    /// Optional step times render as "-" when the step has not happened.
    /// </summary>
    static string Time(DateTimeOffset? value)=>value is {} v?Format.DateTime(v):"-";
    public static string Minutes(double? value)=>value is {} v?v.ToString("0.0",Tr):"-";

    /// <summary>
    /// Styles used by the markup below: .muted for secondary text, .r for right-aligned cells,
    /// tr.total for the bold closing row, .kpi for Kpi blocks, and smaller margins when printing.
    /// </summary>
    const string Css="body{font-family:Segoe UI,Arial,sans-serif;color:#0f172a;margin:32px}\r\nh1{font-size:20px;margin:0 0 4px} .muted{color:#64748b;font-size:12px;margin-bottom:18px}\r\nh2{font-size:15px;margin:22px 0 6px} table{width:100%;border-collapse:collapse;font-size:12px;margin-bottom:8px}\r\nth,td{text-align:left;padding:6px 8px;border-bottom:1px solid #e2e8f0} th{background:#f1f5f9;font-weight:600}\r\ntd.r,th.r{text-align:right} tr.total td{font-weight:700;background:#f8fafc}\r\n.kpi{display:inline-block;margin:0 24px 12px 0}.kpi b{display:block;font-size:18px}\r\n@media print{body{margin:12mm}}";
 /// <summary>
 /// Title, range and creation time are HTML-encoded, but bodyHtml is inserted as is, so it must
 /// already be encoded, as Kpi, Heading and Table do. The script waits 300 ms after load before
 /// calling window.print().
 /// </summary>
 public string PrintPage(string title,string rangeText,string bodyHtml)=>
  "<!doctype html><html lang=\"tr\"><head><meta charset=\"utf-8\"><title>"+Encode(title)+" – TalneTia</title><style>"+Css+"</style></head><body>"+
  "<h1>"+Encode(title)+"</h1><div class=\"muted\">TalneTia Kurye Firma Paneli · "+Encode(rangeText)+" · Oluşturulma: "+Encode(Format.DateTime(DateTimeOffset.UtcNow))+"</div>"+
  bodyHtml+"<script>window.addEventListener('load',function(){setTimeout(function(){window.print()},300)})</script></body></html>";

 public string Kpi(string label,string value)=>$"<div class=\"kpi\"><span class=\"muted\">{Encode(label)}</span><b>{Encode(value)}</b></div>";
 /// <summary>
 /// A header starting with "r:" loses that prefix and right-aligns its header and every cell in
 /// that column; cells beyond the header count get no alignment.
 /// </summary>
 public string Table(IReadOnlyList<string> headers,IEnumerable<IReadOnlyList<string>> rows,bool lastRowTotal=false)
 {
  var sb=new StringBuilder("<table><thead><tr>");
  foreach(var h in headers) sb.Append(h.StartsWith("r:")?"<th class=\"r\">"+Encode(h[2..])+"</th>":"<th>"+Encode(h)+"</th>");
  sb.Append("</tr></thead><tbody>");
  // Materialized so the index of the last row is known for the total styling.
  var list=rows.ToList();
  for(int i=0;i<list.Count;i++)
  {
   // Only the final row gets the total class; with no rows the body stays empty.
   sb.Append(lastRowTotal&&i==list.Count-1?"<tr class=\"total\">":"<tr>");
   for(int c=0;c<list[i].Count;c++)sb.Append(headers.Count>c&&headers[c].StartsWith("r:")?"<td class=\"r\">"+Encode(list[i][c])+"</td>":"<td>"+Encode(list[i][c])+"</td>");
   sb.Append("</tr>");
  }
  return sb.Append("</tbody></table>").ToString();
 }
 public string Heading(string text)=>"<h2>"+Encode(text)+"</h2>";
 /// <summary>
 /// Null becomes an empty string before encoding.
 /// </summary>
 static string Encode(string? s)=>WebUtility.HtmlEncode(s??"");
}
