/*
 * Drives the brand details page through bUnit: its week picker, store grid, filter and sort, the
 * Excel exports and the adjustments dialog. What the grid shows is compared with sums worked out
 * from the context's Db. Each test builds its own AppContext through Open, and the caller must
 * dispose it, since this class holds no shared context. Expected money comes from WeekNet and
 * Money, so the asserts follow whatever sales the chosen week holds rather than fixed figures.
 */
using Blazored.Toast;
using Bunit;
using Bunit.Rendering;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client.Pages.Franchises;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Radzen.Blazor;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    public class BrandPageTests
    {
        /// <summary>
        /// Db.Today is static, so it is set again for each test, since xUnit builds a new instance
        /// per test. The tests read the offered weeks for its year.
        /// </summary>
        public BrandPageTests() => Db.Today = AppContext.DayWithPastWeeks;

        /// <summary>
        /// Sales are added before sign-in and render, so the first load already includes them.
        /// RadzenDialog and BlazoredToasts share one host fragment, so dialog fields and toast text
        /// are both read from host. The brand comes in through the brandCode parameter.
        /// </summary>
        private static async Task<(AppContext ctx, IRenderedComponent<BrandDetails> page, IRenderedComponent<ContainerFragment> host)> Open(string user = "franchisee", string brand = "NWG")
        {
            var ctx = new AppContext();
            ctx.Db.Sales.Add(new() { StoreId = 1, SaleDate = Db.Today, NetSales = 1000 });
            ctx.Db.Sales.Add(new() { StoreId = 2, SaleDate = Db.Today, NetSales = 400 });
            await ctx.SignIn(user);
            var host = ctx.Render(b => { b.OpenComponent<RadzenDialog>(0); b.CloseComponent(); b.OpenComponent<BlazoredToasts>(1); b.CloseComponent(); });
            var page = ctx.Render<BrandDetails>(p => p.Add(x => x.brandCode, brand));
            return (ctx, page, host);
        }

        /// <summary>
        /// Clicks the first button whose text contains the given words, and throws if there is
        /// none.
        /// </summary>
        private static void Click<TComponent>(IRenderedComponent<TComponent> cut, string text) where TComponent : IComponent =>
            cut.FindAll("button").First(b => b.TextContent.Contains(text)).Click();

        /// <summary>
        /// Waits for grid rows so the Adjustments button is clicked on a loaded page. It then waits
        /// until the amount inputs have rendered in the host.
        /// </summary>
        private static void OpenDialog(IRenderedComponent<BrandDetails> page, IRenderedComponent<ContainerFragment> host)
        {
            page.WaitForAssertion(() => Assert.NotEmpty(GridRows(page)), T);
            Click(page, "Adjustments");
            host.WaitForAssertion(() => Assert.NotEmpty(host.FindAll("input[name=TxtAdjustAmount]")), T);
        }

        /// <summary>
        /// Timeout passed to every wait in this class.
        /// </summary>
        private static readonly TimeSpan T = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Fixed to en-US so expectations do not depend on the machine's culture. For example, 1000
        /// becomes $1,000.00, and null becomes an empty string.
        /// </summary>
        private static string Money(decimal? value) => string.Format(new System.Globalization.CultureInfo("en-US"), "{0:C}", value);

        /// <summary>
        /// Sums one store's saved net sales dated from the week's start to its end, both ends
        /// included, counting a missing amount as 0.
        /// </summary>
        private static decimal WeekNet(Db db, int store, VwFiscalPeriodViewModel week) =>
            db.Sales.Where(s => s.StoreId == store && s.SaleDate >= week.week_start_date && s.SaleDate <= week.week_end_date).Sum(s => s.NetSales ?? 0);

        /// <summary>
        /// Trimmed cell texts of each data row, in display order. Column 0 is the store name, 3 the
        /// net sales, and 4 to 6 the adjustment figures.
        /// </summary>
        private static List<string[]> GridRows(IRenderedComponent<BrandDetails> page) =>
            page.FindAll("tbody tr.rz-data-row").Select(r => r.QuerySelectorAll("td").Select(td => td.TextContent.Trim()).ToArray()).ToList();

        [Fact]
        public async Task OpeningABrandShowsItsWeeksAndTheUsersStoresWithTheirFigures()
        {
            var (ctx, page, _) = await Open();
            using var _ = ctx;
            page.WaitForAssertion(() => Assert.Equal(2, GridRows(page).Count), T);
            Assert.Contains("NWG - Northwind Grill", page.Find("h3.card-title").TextContent);
            // The dropdown must list store 1's offered weeks in the same order. The fourth is
            // labelled Closed exactly when that week ended before the machine's today, and the
            // first week is selected by default.
            var weeks = ctx.Db.OfferedWeeks(Db.Today.Year, [1]);
            var week = weeks[0];
            Assert.Equal(weeks.Count, page.FindAll("li.rz-dropdown-item").Count);
            Assert.Equal(weeks[3].week_end_date < DateTime.Today, page.FindAll("li.rz-dropdown-item")[3].TextContent.Contains("- Closed"));
            Assert.Equal(week.PeriodId, page.FindComponent<RadzenDropDown<string>>().Instance.Value);
            var rows = GridRows(page);
            // With no adjustment saved, the adjustment columns stay empty and the last column
            // repeats the net sales.
            Assert.Equal(["Downtown", "Weekly", "USA", Money(WeekNet(ctx.Db, 1, week)), "", "", Money(WeekNet(ctx.Db, 1, week))], rows[0]);
            Assert.Equal("Lakeside", rows[1][0]);
        }

        [Fact]
        public async Task TypingInTheStoreNameFilterNarrowsTheRowsAndClearingItBringsThemBack()
        {
            var (ctx, page, _) = await Open();
            using var _ = ctx;
            page.WaitForAssertion(() => Assert.Equal(2, GridRows(page).Count), T);
            // The filter matches regardless of case ("lake" finds Lakeside), and clearing it
            // brings both rows back.
            page.Find("input[aria-label^='Store Name filter']").Change("lake");
            page.WaitForAssertion(() => Assert.Equal(["Lakeside"], GridRows(page).Select(r => r[0])), T);
            page.Find("input[aria-label^='Store Name filter']").Change("");
            page.WaitForAssertion(() => Assert.Equal(2, GridRows(page).Count), T);
        }

        [Fact]
        public async Task SortingByAdjByDiffOrdersTheRowsByTheirAdjustmentAmount()
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            // Row 0 gets 300 and row 1 gets 100. The wait on row 1's column 4 makes sure the saved
            // figures show before sorting starts.
            host.FindAll("input[name=TxtAdjustAmount]")[0].Change("300");
            host.FindAll("input[name=TxtAdjustAmount]")[1].Change("100");
            host.Find("form").Submit();
            page.WaitForAssertion(() => Assert.Equal(Money(100), GridRows(page)[1][4]), T);
            // The first click sorts ascending, putting Lakeside (100) ahead of Downtown (300), and
            // the second click reverses that order.
            foreach (var order in new[] { new[] { "Lakeside", "Downtown" }, ["Downtown", "Lakeside"] })
            {
                await page.InvokeAsync(() => page.Find(".rz-column-title[title='Adj. by Diff']").Click());
                page.WaitForAssertion(() => Assert.Equal(order, GridRows(page).Select(r => r[0])), T);
            }
        }

        [Fact]
        public async Task ABrandTheUserMayNotSeeSendsTheUserHome()
        {
            using var ctx = new AppContext();
            await ctx.SignIn("franchisee");
            var nav = ctx.Services.GetRequiredService<NavigationManager>();
            // A brand the franchisee may not see. App's router opens the page, which must send the
            // user home and leave no brand page rendered.
            nav.NavigateTo("/FBK");
            var app = ctx.Render<QuanoRia.Royalty.Client.App>();
            app.WaitForAssertion(() => Assert.Contains("Welcome to", app.Markup), T);
            Assert.Equal(nav.BaseUri, nav.Uri);
            Assert.Empty(app.FindComponents<BrandDetails>());
        }

        [Fact]
        public async Task ClearingThePeriodEmptiesTheGridAndAnotherWeekShowsItsFigures()
        {
            var (ctx, page, _) = await Open();
            using var _ctx = ctx;
            page.WaitForAssertion(() => Assert.Equal(2, GridRows(page).Count), T);
            // With the picker cleared no week is chosen, so the grid empties. Picking the fourth
            // week then shows store 1's net for that week.
            page.Find(".rz-dropdown-clear-icon").Click();
            page.WaitForAssertion(() => Assert.Empty(GridRows(page)), T);
            var week = ctx.Db.OfferedWeeks(Db.Today.Year, [1])[3];
            page.FindAll("li.rz-dropdown-item")[3].Click();
            page.WaitForAssertion(() => Assert.Equal(Money(WeekNet(ctx.Db, 1, week)), GridRows(page)[0][3]), T);
        }

        [Fact]
        public async Task EachExportDownloadsAWorkbookOfTheGridsWeek()
        {
            var (ctx, page, _) = await Open();
            using var _ctx = ctx;
            page.WaitForAssertion(() => Assert.Equal(2, GridRows(page).Count), T);
            // Picks the third week and waits for its figures, so the exports are requested for
            // that week, not the default one.
            var week = ctx.Db.OfferedWeeks(Db.Today.Year, [1])[2];
            page.FindAll("li.rz-dropdown-item")[2].Click();
            page.WaitForAssertion(() => Assert.Equal(Money(WeekNet(ctx.Db, 1, week)), GridRows(page)[0][3]), T);
            var grid = GridRows(page);
            Click(page, "Detail");
            Click(page, "Summarized");
            // Each export button makes one JS eval call, and both calls must be present before
            // they are read.
            page.WaitForAssertion(() => Assert.Equal(2, ctx.JSInterop.Invocations.Count(i => i.Identifier == "eval")), T);
            var sheets = new List<IXLWorksheet>();
            foreach (var call in ctx.JSInterop.Invocations.Where(i => i.Identifier == "eval"))
            {
                // The download address is the first backtick-quoted part of the eval script. Each
                // reply must be an attachment holding a workbook.
                var response = await ctx.Stub.CreateClient().GetAsync(((string)call.Arguments[0]).Split('`')[1]);
                Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
                sheets.Add(new XLWorkbook(await response.Content.ReadAsStreamAsync()).Worksheet(1));
            }
            // Skips the header row. Downtown's detail rows must fall inside the week, and their
            // column 5 amounts must add up to the grid's net for Downtown.
            var detail = sheets[0].RowsUsed().Skip(1).Where(r => r.Cell(3).GetString() == "Downtown").ToList();
            Assert.All(detail, r => Assert.InRange(r.Cell(4).GetDateTime(), week.week_start_date, week.week_end_date));
            Assert.Equal(grid[0][3], Money(detail.Sum(r => (decimal)r.Cell(5).GetDouble())));
            // The summary sheet must list the three store codes in this order. Its second data
            // row's column 6 must equal the net in the grid's second row.
            var summary = sheets[1].RowsUsed().Skip(1).ToList();
            Assert.Equal(["NWG101", "NWG105", "NWG310"], summary.Select(r => r.Cell(2).GetString()));
            Assert.Equal(grid[1][3], Money((decimal)summary[1].Cell(6).GetDouble()));
        }

        [Fact]
        public async Task SavingAnAmountAndATotalShowsTheNewFiguresAndReachesTheApprovers()
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            var week = ctx.Db.OfferedWeeks(Db.Today.Year, [1])[0];
            // The nets are read before saving because every expected figure below derives from
            // them.
            decimal net1 = WeekNet(ctx.Db, 1, week), net2 = WeekNet(ctx.Db, 2, week);
            host.FindAll("input[name=TxtAdjustAmount]")[0].Change("150");
            // An amount on row 0 and a total on row 1: the page derives the other figure in each
            // row, as total = net + amount and amount = total - net. With a net of 400, a total of
            // 999 gives an amount of 599.
            host.FindAll("input[name=TxtTotalAdjust]")[1].Change("999");
            host.Find("form").Submit();
            host.WaitForAssertion(() => Assert.Contains("Adjustments registerd successfully.", host.Markup), T);
            host.WaitForAssertion(() => Assert.Empty(host.FindAll("form")), T);
            // Columns 4 to 6 after saving show the amount, then the total twice.
            page.WaitForAssertion(() => Assert.Equal([Money(150), Money(net1 + 150), Money(net1 + 150)], GridRows(page)[0][4..7]), T);
            Assert.Equal([Money(999 - net2), Money(999), Money(999)], GridRows(page)[1][4..7]);
            // Both saved adjustments must come back as pending (status 0, active 1). They are
            // sorted by store id before comparing.
            var pending = await ctx.Services.GetRequiredService<IFranchisesService>().GetStoresAdjustments(new GetStoresAdjustmentsRequest { status = 0, active = 1 });
            Assert.Equal([1, 2], pending.Data.Select(a => a.StoreId).Order());
        }

        [Fact]
        public async Task SavingWithNothingEnteredSaysSoAndKeepsTheDialog()
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            host.Find("form").Submit();
            // Submitting with every field empty must show a message, keep the form open and save
            // nothing.
            host.WaitForAssertion(() => Assert.Contains("There are no adjustments to process.", host.Markup), T);
            Assert.Single(host.FindAll("form"));
            Assert.Empty(ctx.Db.Adjustments);
        }

        [Fact]
        public async Task CancelChangesNothing()
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            var before = GridRows(page);
            host.FindAll("input[name=TxtAdjustAmount]")[0].Change("150");
            // Cancel must close the dialog without saving, and the grid must be unchanged.
            Click(host, "Cancel");
            host.WaitForAssertion(() => Assert.Empty(host.FindAll("form")), T);
            Assert.Empty(ctx.Db.Adjustments);
            page.WaitForAssertion(() => Assert.Equal(before, GridRows(page)), T);
        }

        [Theory]
        [InlineData("TxtAdjustAmount", "TxtTotalAdjust", 150)]
        [InlineData("TxtTotalAdjust", "TxtAdjustAmount", 900)]
        public async Task EachFieldOfARowDerivesAndLocksTheOtherUntilCleared(string typed, string derived, decimal value)
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            var net = WeekNet(ctx.Db, 1, ctx.Db.OfferedWeeks(Db.Today.Year, [1])[0]);
            // An amount is added to the net, and a total has the net taken off. With a net of
            // 1000, an amount of 150 gives a total of 1150, and a total of 900 gives an amount of
            // -100.
            var expected = typed == "TxtAdjustAmount" ? net + value : value - net;
            // Finds the numeric field by name; the first match is row 0's.
            RadzenNumeric<decimal?> Field(string name) => host.FindComponents<RadzenNumeric<decimal?>>().First(n => n.Instance.Name == name).Instance;
            host.FindAll($"input[name={typed}]")[0].Change(value.ToString());
            host.WaitForAssertion(() => Assert.Equal(expected, Field(derived).Value), T);
            // While one field holds a value, the other is read-only. Clearing it empties the other
            // field and unlocks it again.
            Assert.True(Field(derived).ReadOnly);
            host.FindAll($"input[name={typed}]")[0].Change("");
            host.WaitForAssertion(() => Assert.Null(Field(derived).Value), T);
            Assert.False(Field(derived).ReadOnly);
        }

        [Fact]
        public async Task OnlyFilledRowsAreSent()
        {
            var (ctx, page, host) = await Open();
            using var _ctx = ctx;
            OpenDialog(page, host);
            // Only row 1, store 2, gets a value. The single saved adjustment shows that empty rows
            // are skipped.
            host.FindAll("input[name=TxtAdjustAmount]")[1].Change("-50");
            host.Find("form").Submit();
            host.WaitForAssertion(() => Assert.Empty(host.FindAll("form")), T);
            var saved = Assert.Single(ctx.Db.Adjustments);
            // The net is taken over store 2's own first offered week. The saved total must equal
            // that net plus the -50 amount.
            var net = WeekNet(ctx.Db, 2, ctx.Db.OfferedWeeks(Db.Today.Year, [2])[0]);
            Assert.Equal((2, net, -50m, net - 50), (saved.StoreId, saved.TotalNetSales, saved.AdjustmentAmount.Value, saved.TotalAdjustment.Value));
        }
    }
}
