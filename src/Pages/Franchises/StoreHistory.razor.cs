/*
 * Renders a store's daily sales history as a Bootstrap-styled card containing a table, built by
 * hand in BuildRenderTree rather than from markup. The header line shows the reporting frequency
 * and the expected, reported and missing day counts exactly as the parent passes them in. The body
 * writes one row per SalesHistory entry and keeps running totals as it goes. When an entry has a
 * reason set, it adds a full-width explanation row beneath that day. A bold totals row comes last,
 * and an empty list produces a single placeholder row instead. AddMoneyCell and AddTotalCell emit
 * the currency cells, and each call uses three consecutive sequence numbers starting from the one
 * passed in.
 */
using Blazored.LocalStorage;
using Blazored.Toast.Services;
using QuanoRia.Royalty.Client.Services;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Shared.Constants;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.JSInterop;
using MoreLinq;
using Radzen;
using Radzen.Blazor;

namespace QuanoRia.Royalty.Client.Pages.Franchises
{
    public class StoreHistory : ComponentBase
    {
        /// <summary>
        /// Whitespace inserted as markup between row cells. The total-row variant is four spaces
        /// shorter, so only the rendered whitespace differs between the two.
        /// </summary>
        private const string CellSeparator = "\r\n                                            ";
        private const string TotalSeparator = "\r\n                                        ";

        /// <summary>
        /// These header values are rendered as given. Nothing checks that reported plus missing
        /// equals expected.
        /// </summary>
        [Parameter] public int storeId { get; set; }
        [Parameter] public string? _periodFrequency { get; set; }
        [Parameter] public int _TotalSalesDates { get; set; }
        [Parameter] public int _TotalSalesDatesProcessed { get; set; }
        [Parameter] public int _TotalSalesDatesPendings { get; set; }
        [Inject] private IAuthService _authService { get; set; } = default!;
        [Inject] private IToastService _toastService { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        [Inject] private ILocalStorageService _localStorage { get; set; } = default!;
        [Inject] private CustomAuthStateProvider _stateProvider { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Parameter] public List<UnitSalesViewModel> SalesHistory { get; set; } = new List<UnitSalesViewModel>();
        private GetSalesByFiscalPeriodRequest request = new GetSalesByFiscalPeriodRequest();
        /// <summary>
        /// Composite format string for the current culture's currency with two decimals. For
        /// example, 1234.5 renders as "$1,234.50" under en-US.
        /// </summary>
        private string currencyFormat = "{0:C2}";

        /// <summary>
        /// Sequence numbers are fixed literals tied to each source position, so every loop
        /// iteration reuses the same numbers for its row, which Blazor's diffing expects. Helper
        /// calls start at base n and use n through n+2, which leaves n+3 free for the separator
        /// that follows each one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style>\r\n    .table .summary {\r\n        border-top: #000 1px solid;\r\n        border-bottom: #000 1px solid;\r\n        color: #000000;\r\n        font-weight: bold;\r\n    }\r\n\r\n    .reasons {\r\n        text-align: left;\r\n        font-weight: bold;\r\n    }\r\n\r\n        .reasons .description {\r\n            font-weight: normal;\r\n        }\r\n</style>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "history");
            builder.AddAttribute(3, "class", "col-12");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card-header");
            builder.OpenElement(8, "h3");
            builder.AddAttribute(9, "class", "card-title text-bold");
            builder.AddMarkupContent(10, "<label class=\"font-weight-normal\">Reporting Frequency:</label> ");
            // A null frequency renders as nothing, and the surrounding text still appears.
            builder.AddContent(11, _periodFrequency);
            builder.AddContent(12, " (Days Expected - ");
            builder.AddContent(13, _TotalSalesDates);
            builder.AddContent(14, " / Days Reported - ");
            builder.AddContent(15, _TotalSalesDatesProcessed);
            builder.AddContent(16, " / Days Missing - ");
            builder.AddContent(17, _TotalSalesDatesPendings);
            builder.AddContent(18, ")");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n        ");

            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "card-body");
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "row");
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "col-12");
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "table-responsive");
            builder.OpenElement(28, "table");
            builder.AddAttribute(29, "class", "table table-striped table-bordered");
            // Nine header columns, five of them hidden with display:none. The body and total cells
            // for Gross, Promo, Voids, Discounts and Tax use d-none in the same order, so visible
            // headers and cells stay aligned.
            builder.AddMarkupContent(30, "<thead><tr><th>WeekDay</th>\r\n                                    <th>Sales Date</th>\r\n                                    <th>Net Sales</th>\r\n                                    <th style=\"display:none;\">Gross</th>\r\n                                    <th style=\"display:none;\">Coupons / Promo</th>\r\n                                    <th style=\"display:none;\">Voids</th>\r\n                                    <th style=\"display:none;\">Discounts</th>\r\n                                    <th style=\"display:none;\">Tax</th>\r\n                                    <th>Check Count</th></tr></thead>\r\n                            ");
            builder.OpenElement(31, "tbody");

            if (SalesHistory.Count() > 0)
            {
                int checkCount = 0;
                decimal netTotal = 0;
                decimal grossTotal = 0;
                decimal voidTotal = 0;
                decimal discountTotal = 0;
                decimal promoTotal = 0;
                decimal taxTotal = 0;

                foreach (var sale in SalesHistory)
                {
                    // Money totals only include days whose TotalChecks has a value, but zero
                    // checks still counts. A day with NetSales 500 and null TotalChecks shows
                    // $500.00 in its row yet adds 0 to netTotal.
                    bool hasChecks = sale.TotalChecks.HasValue;
                    checkCount += sale.TotalChecks ?? 0;
                    netTotal += hasChecks ? sale.NetSales.GetValueOrDefault() : 0;
                    grossTotal += hasChecks ? sale.GrossSales.GetValueOrDefault() : 0;
                    voidTotal += hasChecks ? sale.Void.GetValueOrDefault() : 0;
                    discountTotal += hasChecks ? sale.Discounts.GetValueOrDefault() : 0;
                    promoTotal += hasChecks ? sale.Promo.GetValueOrDefault() : 0;
                    taxTotal += hasChecks ? sale.Tax.GetValueOrDefault() : 0;

                    builder.OpenElement(32, "tr");
                    builder.OpenElement(33, "td");
                    // "ddd" gives the culture's abbreviated weekday name, such as "Mon".
                    builder.AddContent(34, sale.SaleDate.ToString("ddd"));
                    builder.CloseElement();
                    builder.AddMarkupContent(35, CellSeparator);
                    builder.OpenElement(36, "td");
                    builder.AddAttribute(37, "class");
                    // In a custom format string "/" is replaced by the current culture's date
                    // separator, so the output is not always slash-separated.
                    builder.AddContent(38, sale.SaleDate.ToString("yyyy/MM/dd"));
                    builder.CloseElement();
                    builder.AddMarkupContent(39, CellSeparator);
                    AddMoneyCell(builder, 40, "money", sale.NetSales);
                    builder.AddMarkupContent(43, CellSeparator);
                    AddMoneyCell(builder, 44, "money d-none", sale.GrossSales);
                    builder.AddMarkupContent(47, CellSeparator);
                    AddMoneyCell(builder, 48, "money d-none", sale.Promo);
                    builder.AddMarkupContent(51, CellSeparator);
                    AddMoneyCell(builder, 52, "money d-none", sale.Void);
                    builder.AddMarkupContent(55, CellSeparator);
                    AddMoneyCell(builder, 56, "money d-none", sale.Discounts);
                    builder.AddMarkupContent(59, CellSeparator);
                    AddMoneyCell(builder, 60, "money d-none", sale.Tax);
                    builder.AddMarkupContent(63, CellSeparator);
                    builder.OpenElement(64, "td");
                    // Null and zero check counts both show "--". The totals row instead prints the
                    // raw sum, so a list with no checks shows 0 there.
                    object checks = sale.TotalChecks.HasValue && sale.TotalChecks.Value > 0 ? sale.TotalChecks : "--";
                    builder.AddContent(65, checks);
                    builder.CloseElement();
                    builder.CloseElement();

                    // The explanation row spans all nine columns, hidden ones included. It shows
                    // the reason code and comment, then who entered it.
                    if (sale.Reason > 0)
                    {
                        builder.OpenElement(66, "tr");
                        builder.OpenElement(67, "td");
                        builder.AddAttribute(68, "colspan", "9");
                        builder.AddAttribute(69, "class", "text-center");
                        builder.OpenElement(70, "p");
                        builder.AddAttribute(71, "class", "reasons");
                        builder.AddContent(72, "Net Zero Sales Rason Selected: ");
                        builder.OpenElement(73, "p");
                        builder.AddAttribute(74, "class", "description");
                        builder.AddContent(75, sale.ReasonCode + " - " + sale.ReasonComment);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(76, "\r\n                                                    ");
                        builder.OpenElement(77, "p");
                        builder.AddAttribute(78, "class", "reasons");
                        builder.AddContent(79, "Net Zero Sales Reason Entered By:");
                        builder.OpenElement(80, "p");
                        builder.AddAttribute(81, "class", "description");
                        builder.AddContent(82, sale.ReasonBy);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // The first two total cells are static markup: a "Total" label and an empty date
                // cell. The money totals follow in the same column order as the day rows.
                builder.OpenElement(83, "tr");
                builder.AddMarkupContent(84, "<td class=\"summary\"><b>Total</b></td>\r\n                                        <td class=\"summary\"></td>\r\n                                        ");
                AddTotalCell(builder, 85, "money summary text-bold", netTotal);
                builder.AddMarkupContent(88, TotalSeparator);
                AddTotalCell(builder, 89, "money summary text-bold d-none", grossTotal);
                builder.AddMarkupContent(92, TotalSeparator);
                AddTotalCell(builder, 93, "money summary text-bold d-none", promoTotal);
                builder.AddMarkupContent(96, TotalSeparator);
                AddTotalCell(builder, 97, "money summary text-bold d-none", voidTotal);
                builder.AddMarkupContent(100, TotalSeparator);
                AddTotalCell(builder, 101, "money summary text-bold d-none", discountTotal);
                builder.AddMarkupContent(104, TotalSeparator);
                AddTotalCell(builder, 105, "money summary text-bold d-none", taxTotal);
                builder.AddMarkupContent(108, TotalSeparator);
                builder.OpenElement(109, "td");
                builder.AddAttribute(110, "class", "money summary text-bold");
                // Printed as a plain integer, unlike the per-row "--" placeholder.
                builder.AddContent(111, checkCount);
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // This single row replaces both the day rows and the totals row when the list is
                // empty.
                builder.AddMarkupContent(112, "<tr><td colspan=\"4\" class=\"text-center\">No data available</td></tr>");
            }

            // Closes, in order, tbody, table, table-responsive, col-12, row, card-body, card and
            // the outer history div. This matches the eight elements still open at this point.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes a td holding the formatted amount. Null, zero and negative amounts all show "--",
        /// so -25 and 0 look the same. Uses sequence, sequence+1 and sequence+2.
        /// </summary>
        private void AddMoneyCell(RenderTreeBuilder builder, int sequence, string cssClass, decimal? amount)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            // Positive values only; for example, 12.5 becomes "$12.50" under en-US.
            string text = amount.HasValue && amount.Value > 0 ? string.Format(currencyFormat, amount) : "--";
            builder.AddContent(sequence + 2, text);
            builder.CloseElement();
        }

        /// <summary>
        /// Writes a totals td that always shows a currency value, including "$0.00" and negative
        /// sums.
        /// </summary>
        private void AddTotalCell(RenderTreeBuilder builder, int sequence, string cssClass, decimal total)
        {
            builder.OpenElement(sequence, "td");
            builder.AddAttribute(sequence + 1, "class", cssClass);
            // Math.Round on a decimal uses banker's rounding by default, so 10.125 becomes 10.12
            // before the currency format is applied.
            builder.AddContent(sequence + 2, string.Format(currencyFormat, Math.Round(total, 2)));
            builder.CloseElement();
        }
    }
}
