/*
 * Drives the store details page through bUnit for different signed-in users and checks what it
 * shows and saves: the period dropdown, royalty totals, daily entry with its confirmation and
 * zero-sales reasons, the read-only history, the XLS export and the redirect for bad store
 * numbers. Every test signs in on its own AppContext, renders StoreDetails through Open, and then
 * reads the rendered markup, the toast or dialog hosts, and the Db rows behind the services.
 * Db.Today is static state that several tests move to AppContext.DayWithPastWeeks so that older
 * fiscal weeks exist, and Week counts back from it. Dialog and toast hosts are rendered before the
 * page so that popups it raises can be read.
 */
using System.Globalization;
using Blazored.Toast;
using Bunit;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client.Pages.Franchises;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Radzen.Blazor;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    public class StorePageTests
    {
        /// <summary>
        /// Captured once when the class is first used, so every test checks against the same
        /// calendar day; it gives the fiscal year for Week and the entry cut-off, while Db.Today
        /// can be moved on its own.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;
        /// <summary>
        /// Upper bound for every WaitForAssertion here; the assertion is retried on each render
        /// until it passes or this time runs out.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Each call builds a fresh context signed in as the given role name; the caller owns it
        /// and disposes it with using.
        /// </summary>
        private static async Task<AppContext> As(string user)
        {
            var ctx = new AppContext();
            await ctx.SignIn(user);
            return ctx;
        }

        /// <summary>
        /// Renders the page for a brand code and store number, by default store 101 of NWG. The
        /// selector is a CSS group, so the wait also ends when only the read-only #history table
        /// appears, as it does for viewers and closed weeks.
        /// </summary>
        private static IRenderedComponent<StoreDetails> Open(AppContext ctx, string brand = "NWG", string number = "101")
        {
            var cut = ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, brand).Add(x => x.storeNumber, number));
            // The entry form is ready once its reasons (and the user) have loaded.
            cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll("#frmSales optgroup, #history")), Wait);
            return cut;
        }

        /// <summary>
        /// Returns a fiscal week that began on or before Db.Today, counting back: Week(0) is the
        /// current week, Week(1) the one before it, and so on. ElementAt throws when fewer than
        /// back + 1 weeks have started.
        /// </summary>
        private static VwFiscalPeriodViewModel Week(int back) => Db.FiscalWeeks(Today.Year).Where(w => w.week_start_date <= Db.Today).OrderByDescending(w => w.week_start_date).ElementAt(back);

        /// <summary>
        /// Zero-padded month and day and a four-digit year joined by underscores, the suffix the
        /// page gives each day's input ids such as txtNetSaleAmt_.
        /// </summary>
        private static string Key(DateTime day) => day.ToString("MM_dd_yyyy");

        [Fact]
        public async Task OpenStoreShowsStoreAndItsPeriodsNewestFirstWithTheFirstLoaded()
        {
            // Moving Db.Today puts several finished weeks before it, so the dropdown has locked
            // and closed entries to check.
            Db.Today = AppContext.DayWithPastWeeks;
            using var ctx = await As("franchisee");
            // Deleting store 1's sale on the first day of the previous week leaves that week with
            // a missing day before the page loads.
            ctx.Db.Sales.RemoveAll(s => s.StoreId == 1 && s.SaleDate == Week(1).week_start_date);
            var cut = Open(ctx);

            Assert.Equal("Northwind Grill - #101 - Downtown", cut.Find("h3.card-title").TextContent);
            Assert.Contains("Northwind Foods LLC", cut.Markup);
            var items = cut.FindAll("li.rz-dropdown-item").Select(i => i.TextContent.Trim()).ToList();
            // Cutting each entry after its first ")" drops any status suffix, so only the period
            // names are compared with the weeks Db offers store 1, in the same newest-first order.
            Assert.Equal(ctx.Db.OfferedWeeks(Today.Year, new[] { 1 }).Select(w => w.PeriodName), items.Select(i => i.Split(")")[0] + ")"));
            // The previous week's entry must carry "Locked!" exactly when that week ended before
            // today.
            Assert.Equal(Week(1).week_end_date < Today, items[1].Contains("Locked!"));
            // Where's index counts from the third entry, so i + 2 lines it up with the matching
            // Week; each closed, finished week must end in "- Closed".
            Assert.All(items.Skip(2).Where((_, i) => Week(i + 2).Closed && Week(i + 2).week_end_date < Today), i => Assert.EndsWith("- Closed", i));
            // The newest period is selected on load, and its first day's net sales box is
            // rendered.
            Assert.Equal(Week(0).PeriodName, cut.Find(".rz-dropdown-label").TextContent.Trim());
            Assert.NotNull(cut.Find("#txtNetSaleAmt_" + Key(Week(0).week_start_date)));
        }

        [Theory]
        [InlineData("admin", "310", 0.73)]
        [InlineData("franchisee", "101", 1)]
        public async Task RoyaltyInformationSumsRatesOfConvertedNetSales(string user, string number, decimal rate)
        {
            // The admin case opens store 310, whose net sales are converted at 0.73; the
            // franchisee's store 101 uses a rate of 1, so its amounts pass through unchanged.
            using var ctx = await As(user);
            var store = ctx.Db.Stores.First(s => s.StoreCode == "NWG" + number);
            // Today's 1000 goes straight into the Db rows before the page loads, so it is part of
            // the week being totalled.
            ctx.Db.Sales.Add(new UnitSalesViewModel { StoreId = store.StoreId, SaleDate = Today, NetSales = 1000, TotalChecks = 40, ReasonCode = "" });
            // The expected net is the week's stored net sales times the exchange rate; if the week
            // held only the 1000 added here, the admin case would expect 730.00.
            var net = ctx.Db.Sales.Where(s => s.StoreId == store.StoreId && Db.WeekDays(Week(0)).Contains(s.SaleDate)).Sum(s => s.NetSales.Value) * rate;
            var cut = Open(ctx, "NWG", number);

            // Parses the cell text in the current culture's currency format, so the symbol and
            // group separators are accepted.
            decimal Shown(string id) => decimal.Parse(cut.Find(id).TextContent, NumberStyles.Currency);
            // The currency format rounds a half cent up.
            static decimal Cents(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);
            // Each fee is a percentage of the converted net, rounded to cents: a net of 730.00 at
            // a royalty rate of 5 expects 36.50, and 36.505 would become 36.51 where banker's
            // rounding gives 36.50.
            Assert.Equal(Cents(net), Shown("#txtTotalNetSales"));
            Assert.Equal(Cents(net * store.RoyaltyRate.Value / 100), Shown("#txtTotalRoyaltyRate"));
            // Two cells share this id; the first must hold the international advertising fee and
            // the second the domestic one.
            var ads = cut.FindAll("#txtTotalAdvertisementRate").Select(e => decimal.Parse(e.TextContent, NumberStyles.Currency)).ToList();
            Assert.Equal(new[] { Cents(net * store.AdvertisementRateIntl.Value / 100), Cents(net * store.AdvertisementRate.Value / 100) }, ads);
            // The total applies the sum of all three rates to the net and rounds once, rather than
            // adding the three rounded fees.
            Assert.Equal(Cents(net * (store.RoyaltyRate + store.AdvertisementRate + store.AdvertisementRateIntl).Value / 100), Shown("#txtTotalRoyalty"));
            // The exchange-rate row counts as hidden when the element two levels above the value
            // has the d-none class, which must hold exactly when no conversion applies.
            Assert.Equal(rate == 1, cut.Find("#txtExchangeRate").ParentElement.ParentElement.ClassList.Contains("d-none"));
        }

        [Fact]
        public async Task TypedDaysAreSavedWithToastAndShownAfterReload()
        {
            using var ctx = await As("franchisee");
            // The toast host is rendered first so the success message raised on submit can be read
            // from its markup.
            var toasts = ctx.Render<BlazoredToasts>();
            var cut = Open(ctx);
            // Only days up to today that Db does not mark closed are typed into; each gets 1500
            // plus its day of month, so the 14th is saved as 1514.
            var days = Db.WeekDays(Week(0)).Where(d => d <= Today && !Db.DayClosed(d)).ToList();
            foreach (var day in days)
            {
                cut.Find("#txtNetSaleAmt_" + Key(day)).Change(1500 + day.Day);
                cut.Find("#txtTotalChecks_" + Key(day)).Change(75);
            }
            // Days after today must be rendered with disabled net sales boxes.
            Assert.All(Db.WeekDays(Week(0)).Where(d => d > Today), d => Assert.True(cut.Find("#txtNetSaleAmt_" + Key(d)).HasAttribute("disabled")));
            cut.Find("#frmSales").Submit();

            // The save is awaited through the toast, and the rows are checked only after it shows.
            toasts.WaitForAssertion(() => Assert.Contains("Daily Sale Entry has been submitted successfully.", toasts.Markup), Wait);
            Assert.All(days, d => Assert.Contains(ctx.Db.Sales, s => s.StoreId == 1 && s.SaleDate == d && s.NetSales == 1500 + d.Day && s.TotalChecks == 75 && s.UserId == 2));
            var reloaded = Open(ctx);
            // The total covers every stored row of store 1 in the week, including seeded ones, and
            // counts a missing net amount as zero; a second render must show it in the 0.00 format
            // and keep today's typed value.
            var total = ctx.Db.Sales.Where(s => s.StoreId == 1 && Db.WeekDays(Week(0)).Contains(s.SaleDate)).Sum(s => s.NetSales ?? 0);
            Assert.Equal(total.ToString("0.00"), reloaded.Find(".SumNetsales").TextContent);
            Assert.Equal((1500 + Today.Day).ToString(), reloaded.Find("#txtNetSaleAmt_" + Key(Today)).GetAttribute("value"));
        }

        [Theory]
        [InlineData("No", false)]
        [InlineData("Yes", true)]
        public async Task TodayIncompleteAsksFirstAndSavesOnlyOnYes(string answer, bool saved)
        {
            using var ctx = await As("franchisee");
            var dialog = ctx.Render<RadzenDialog>();
            var cut = Open(ctx);
            // Only today's net sales are typed and its checks are left empty, which makes the day
            // incomplete on submit.
            cut.Find("#txtNetSaleAmt_" + Key(Today)).Change(640);
            cut.Find("#frmSales").Submit();

            // Submitting first opens a dialog that lists the incomplete dates in MM/dd/yyyy form,
            // with today among them.
            dialog.WaitForAssertion(() => Assert.Contains("The following dates are incomplete <ul><li>" + Today.ToString("MM/dd/yyyy"), dialog.Markup), Wait);
            dialog.FindAll("button").Single(b => b.TextContent.Trim() == answer).Click();
            // No must leave the Db untouched, while Yes must store the 640 for store 1.
            cut.WaitForAssertion(() => Assert.Equal(saved, ctx.Db.Sales.Any(s => s.StoreId == 1 && s.SaleDate == Today && s.NetSales == 640)), Wait);
        }

        [Fact]
        public async Task ZeroDayShowsItsReasonRowAndSavesWithTheReasonAndWhoEnteredIt()
        {
            using var ctx = await As("franchisee");
            var dialog = ctx.Render<RadzenDialog>();
            var cut = Open(ctx);
            // Today's zero-sales reason row starts hidden through an inline display:none style.
            Assert.Equal("display:none;", cut.Find("#netZero_" + Key(Today)).GetAttribute("style"));
            cut.Find("#slcReasonZero_" + Key(Today)).Change("3");
            cut.Find("#txtComments_" + Key(Today)).Change("Register down");
            // Picking reason 3 and typing a comment must reveal the row; a missing style attribute
            // also counts as shown.
            cut.WaitForAssertion(() => Assert.Equal("", cut.Find("#netZero_" + Key(Today)).GetAttribute("style") ?? ""), Wait);
            cut.Find("#frmSales").Submit();
            // The click is inside the wait, so it is retried until the confirmation dialog's Yes
            // button exists.
            dialog.WaitForAssertion(() => dialog.FindAll("button").Single(b => b.TextContent.Trim() == "Yes").Click(), Wait);

            // The saved row must keep reason 3, the comment and user id 2.
            cut.WaitForAssertion(() => Assert.Contains(ctx.Db.Sales, s => s.StoreId == 1 && s.SaleDate == Today && s.Reason == 3 && s.ReasonComment == "Register down" && s.UserId == 2), Wait);
        }

        [Theory]
        [InlineData("viewer", 0)]
        [InlineData("franchisee", 2)]
        public async Task ClosedWeekOrReadOnlyUserShowsHistoryWithTotalsAndReasons(string user, int weeksBack)
        {
            // In both cases the page must show the history table for the chosen week instead of
            // the entry form.
            Db.Today = AppContext.DayWithPastWeeks;
            using var ctx = await As(user);
            var week = Week(weeksBack);
            // The rows go in through the sale service: a zero day with reason 1 and the comment
            // Snow, then the next day at 900.50.
            await ctx.Services.GetRequiredService<ISaleServices>().ProcessUnitSalesEntry(new()
            {
                new() { StoreId = 1, SaleDate = week.week_start_date, NetSales = 0, TotalChecks = 0, Reason = 1, ReasonComment = "Snow", UserId = 2 },
                new() { StoreId = 1, SaleDate = week.week_start_date.AddDays(1), NetSales = 900.5m, TotalChecks = 45, UserId = 2 }
            });
            var cut = Open(ctx);
            // Dropdown entries are listed newest first, so index weeksBack selects the same week
            // as Week(weeksBack).
            if (weeksBack > 0)
                cut.FindAll("li.rz-dropdown-item")[weeksBack].Click();

            // The history has loaded once it shows the week's start in yyyy/MM/dd form.
            cut.WaitForAssertion(() => Assert.Contains(week.week_start_date.ToString("yyyy/MM/dd"), cut.Find("#history").TextContent), Wait);
            Assert.Empty(cut.FindAll("#frmSales"));
            var net = ctx.Db.Sales.Where(s => s.StoreId == 1 && Db.WeekDays(week).Contains(s.SaleDate)).Sum(s => s.NetSales.Value);
            // The third summary cell holds the week's net total as currency with two decimals.
            Assert.Equal(net.ToString("C2"), cut.FindAll("#history td.summary")[2].TextContent);
            // The reason label and its comment are joined by " - ", and the name of the user who
            // entered the row must appear too.
            Assert.Contains("Store closed - weather - Snow", cut.Find("#history").TextContent);
            Assert.Contains("Frank Owner", cut.Find("#history").TextContent);
        }

        [Fact]
        public async Task ClosedDaysSitInTheClosedDatesPanelWithTheirReason()
        {
            Db.Today = AppContext.DayWithPastWeeks;
            using var ctx = await As("franchisee");
            // A zero day with reason 2 is stored through the sale service, read back with
            // GetSalesByFiscalPeriod for that week, and the rows are handed straight to
            // StoreSalesEntry without the page.
            var week = Week(2);
            var sales = ctx.Services.GetRequiredService<ISaleServices>();
            await sales.ProcessUnitSalesEntry(new() { new() { StoreId = 1, SaleDate = week.week_start_date, NetSales = 0, Reason = 2, UserId = 2 } });
            var rows = (await sales.GetSalesByFiscalPeriod(new() { store = 1, year = week.year_code, period = week.period_number, week = week.week_period_number })).Data;
            var cut = ctx.Render<StoreSalesEntry>(p => p.Add(x => x._SalesEntry, rows));

            var panel = cut.Find("#demo1");
            // Every day of the week must be listed in the #demo1 panel, and no editable day rows,
            // whose ids start with tr_, may be rendered.
            Assert.All(Db.WeekDays(week), d => Assert.Contains(d.ToString("MM/dd/yyyy"), panel.TextContent));
            // The reason line is matched with its wording exactly as the component renders it,
            // followed by the entering user's name.
            Assert.Contains("Net Zero Sales Rason Selected: Store closed - holiday", panel.TextContent);
            Assert.Contains("Frank Owner", panel.TextContent);
            Assert.Empty(cut.FindAll("tr[id^=tr_]"));
        }

        [Fact]
        public async Task ExportXlsDownloadsTheStoreWeekDays()
        {
            using var ctx = await As("franchisee");
            // Today's 1234.50 and 61 checks are added before the page loads, so the export must
            // contain them.
            ctx.Db.Sales.Add(new UnitSalesViewModel { StoreId = 1, SaleDate = Today, NetSales = 1234.5m, TotalChecks = 61, ReasonCode = "" });
            var cut = Open(ctx);
            cut.FindAll("button").Single(b => b.TextContent.Contains("Export XLS")).Click();
            // The export runs through an eval call over JS interop; the test waits for one and
            // reads the last.
            cut.WaitForAssertion(() => Assert.NotEmpty(ctx.JSInterop.Invocations["eval"]), Wait);

            var script = (string)ctx.JSInterop.Invocations["eval"].Last().Arguments[0];
            // The download URL sits between the first pair of backticks in the script text.
            var url = script.Split('`')[1];
            // The URL is fetched with a client from ctx.Stub, which serves the file.
            using var file = await ctx.Stub.CreateClient().GetAsync(url);
            Assert.Equal("attachment", file.Content.Headers.ContentDisposition.DispositionType);
            Assert.Contains("NWG101", file.Content.Headers.ContentDisposition.FileName);
            using var book = new XLWorkbook(await file.Content.ReadAsStreamAsync());
            // The first used row is a header; each later row is one day of the current week in
            // week order, with the date in column 2, net sales in 3 and checks in 4.
            var rows = book.Worksheet(1).RowsUsed().Skip(1).ToList();
            Assert.Equal(Db.WeekDays(Week(0)), rows.Select(r => r.Cell(2).GetDateTime()));
            var today = rows.Single(r => r.Cell(2).GetDateTime() == Today);
            Assert.Equal(1234.5, today.Cell(3).GetDouble());
            Assert.Equal(61, today.Cell(4).GetDouble());
        }

        [Fact]
        public async Task DaysCountAsReportedOnlyWithSalesAndAsMissingWhenZeroOrEmpty()
        {
            // The year's last week may have one day only; the day before is in a full week.
            if (Db.WeekDays(Week(0)).Count == 1) Db.Today = Db.Today.AddDays(-1);
            using var ctx = await As("franchisee");
            var days = Db.WeekDays(Week(0));
            // Store 1's rows for the week are cleared so that only the two added below count.
            ctx.Db.Sales.RemoveAll(s => s.StoreId == 1 && days.Contains(s.SaleDate));
            ctx.Db.Sales.Add(new UnitSalesViewModel { StoreId = 1, SaleDate = days[0], NetSales = 500, TotalChecks = 20, ReasonCode = "" });
            // A day with zero sales and a reason counts as missing, not reported, so a seven-day
            // week must read 7 expected, 1 reported and 6 missing.
            ctx.Db.Sales.Add(new UnitSalesViewModel { StoreId = 1, SaleDate = days[1], NetSales = 0, TotalChecks = 0, Reason = 1, ReasonCode = "Store closed - weather" });
            var cut = Open(ctx);

            Assert.Contains($"(Days Expected - {days.Count} / Days Reported - 1 / Days Missing - {days.Count - 1})", cut.Find("h3.card-title.text-bold label").ParentElement.TextContent);
        }

        [Theory]
        [InlineData("abc")]
        [InlineData("310")]
        public async Task NonNumericOrUnassignedStoreSendsTheUserHome(string number)
        {
            // "abc" is not a number, and store 310, which the admin opens above, is not one the
            // franchisee may use.
            using var ctx = await As("franchisee");
            var nav = ctx.Services.GetRequiredService<NavigationManager>();
            // Navigating to the store's URL first makes the later return to the base URI a visible
            // change.
            nav.NavigateTo("/NWG/" + number);
            var cut = ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, "NWG").Add(x => x.storeNumber, number));

            cut.WaitForAssertion(() => Assert.Equal(nav.BaseUri, nav.Uri), Wait);
        }
    }
}
