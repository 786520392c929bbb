using Blazored.Toast;
using Bunit;
using QuanoRia.Royalty.Client.Pages.Franchises;
using QuanoRia.Royalty.Client.Pages.Franchises.Partials;
using QuanoRia.Royalty.Shared.Constants.Messages;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Radzen.Blazor;
using Xunit;
using Home = QuanoRia.Royalty.Client.Pages.Index;

namespace QuanoRia.Royalty.Tests
{
    public class ReviewTests : IDisposable
    {
        readonly AppContext _ctx = new();
        IRenderedComponent<RadzenComponents> _host;
        IRenderedComponent<BlazoredToasts> _toasts;

        public void Dispose() => _ctx.Dispose();

        // Pending requests of store 1 (NWG/101, with file and comment; listed first) and store 4,
        // for the week the store page opens on.
        async Task<IRenderedComponent<Home>> OpenHome(string user = "approver", bool requests = true)
        {
            var week = Server.Db.FiscalWeeks(DateTime.Today.Year).Last(w => w.week_start_date <= DateTime.Today);
            _ctx.Db.Files.Add(new Server.StoredFile { BillingPeriodFileId = 3, StoreId = 1, FileName = "receipts.pdf" });
            foreach (var (id, store) in requests ? new[] { (1, 1), (2, 4) } : new (int, int)[0])
                _ctx.Db.Adjustments.Add(new StoreAdjustmentViewModel { AdjustmentId = id, StoreId = store, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, AdjustmentAmount = 50 * id, TotalAdjustment = 1000 + 50 * id, Commentary = id == 1 ? "Catering order missed" : null, BillingPeriodFileId = id == 1 ? 3 : null, IsActive = true });
            await _ctx.SignIn(user);
            _host = _ctx.Render<RadzenComponents>();
            _toasts = _ctx.Render<BlazoredToasts>();
            return _ctx.Render<Home>();
        }

        IRenderedComponent<StoreDetails> StorePage() => _ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, "NWG").Add(x => x.storeNumber, "101"));

        static List<string> Rows(IRenderedComponent<Home> cut) => cut.FindAll("tbody tr").Select(r => r.TextContent).ToList();

        static void Click(IRenderedComponent<Home> cut, int row, string text) => cut.FindAll("tbody tr")[row].QuerySelectorAll("button").First(b => b.TextContent.Trim().EndsWith(text)).Click();

        [Fact]
        public async Task Approver_SeesThePendingRequestsOfAllStores()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => Assert.Equal(2, Rows(cut).Count));

            Assert.Contains("Franchisee Revenue Adjustment Submissions for Review", cut.Markup);
            var week = _ctx.Db.Adjustments[0];
            Assert.All(new[] { "Downtown", $"FY{week.FiscalYear}P{week.FiscalPeriod}W{week.FiscalWeek}", "receipts.pdf", "$50.00", "$1,050.00" }, text => Assert.Contains(text, Rows(cut)[0]));
            var info = cut.FindComponents<RadzenButton>().First(b => b.Instance.Icon == "info").Instance;
            await cut.InvokeAsync(info.RaiseMouseEnter);
            _host.WaitForAssertion(() => Assert.Contains("Catering order missed", _host.Markup));
            Click(cut, 0, "receipts.pdf");
            Assert.Contains(_ctx.JSInterop.Invocations, i => i.Arguments[0].ToString().Contains("DownloadFile/3`"));
        }

        [Fact]
        public async Task ApproveOne_RowTurnsApprovedAndTheStorePageShowsItInGreen()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => Click(cut, 0, "Approve"));
            cut.WaitForAssertion(() => Assert.Contains("Approved", Rows(cut)[0]));
            cut.WaitForAssertion(() => Assert.Equal((1, 4), (_ctx.Db.Adjustments[0].IsApproved, _ctx.Db.Adjustments[0].LastModifiedBy)));

            var store = StorePage();
            store.WaitForAssertion(() => Assert.Contains("1,050.00", store.Find("#txtTotalAdjustmentAmount").TextContent), TimeSpan.FromSeconds(10));
            Assert.NotNull(store.Find("td.text-success:has(#txtTotalAdjustmentAmount) .fa-check-circle"));
        }

        [Fact]
        public async Task Deny_AsksForACommentAndTheStoreHistoryShowsIt()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => Click(cut, 0, "Deny"));
            _host.WaitForAssertion(() => _host.FindComponent<DenyAdjustment>());
            var submit = () => _host.FindAll("button").First(b => b.TextContent.Trim() == "Submit").Click();
            submit();
            Assert.Contains(ErrorMessages.DenyAdjustmentValidationMessage, _toasts.Markup);
            _host.Find("textarea").Input("Receipt does not match");
            submit();

            cut.WaitForAssertion(() => Assert.Contains("Denied", Rows(cut)[0]));
            cut.WaitForAssertion(() => Assert.Equal("Receipt does not match", _ctx.Db.Adjustments[0].DeniedComment));
            var history = StorePage();
            history.WaitForAssertion(() => Assert.Contains("Receipt does not match", history.FindComponent<AdjustmentHistory>().Markup), TimeSpan.FromSeconds(10));
            Assert.Contains(StatusLabels.AdjustDenied, history.FindComponent<AdjustmentHistory>().Markup);
        }

        [Fact]
        public async Task ApproveAll_ApprovesEveryRowInListOrder()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("Approve All")).Click());

            cut.WaitForAssertion(() => Assert.All(Rows(cut), row => Assert.Contains("Approved", row)));
            cut.WaitForAssertion(() => Assert.True(_ctx.Db.Adjustments[0].ApprovedDeniedDate < _ctx.Db.Adjustments[1].ApprovedDeniedDate));
        }

        [Fact]
        public async Task ApproveAll_AfterADenial_ApprovesOnlyThePendingRows()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => Click(cut, 0, "Deny"));
            _host.WaitForAssertion(() => _host.Find("textarea").Input("Receipt does not match"));
            _host.FindAll("button").First(b => b.TextContent.Trim() == "Submit").Click();
            cut.WaitForAssertion(() => Assert.Equal(-1, _ctx.Db.Adjustments[0].IsApproved));

            cut.FindAll("button").First(b => b.TextContent.Contains("Approve All")).Click();

            cut.WaitForAssertion(() => Assert.Equal(1, _ctx.Db.Adjustments[1].IsApproved));
            Assert.Equal((-1, "Receipt does not match"), (_ctx.Db.Adjustments[0].IsApproved, _ctx.Db.Adjustments[0].DeniedComment));
            Assert.Contains("Denied", Rows(cut)[0]);
        }

        [Theory]
        [InlineData("approver", false, "There are no submissions to review at this time.")]
        [InlineData("franchisee", true, "Welcome to Fat Brands")]
        public async Task NothingPendingOrNoClaim_ShowsTextAndNoGrid(string user, bool requests, string text)
        {
            var cut = await OpenHome(user, requests);
            cut.WaitForAssertion(() => Assert.Contains(text, cut.Markup));
            Assert.Empty(cut.FindComponents<RadzenDataGrid<StoreAdjustmentViewModel>>());
        }

        [Fact]
        public async Task FailedSave_LeavesTheRowAndWarns()
        {
            var cut = await OpenHome();
            cut.WaitForAssertion(() => Assert.Equal(2, Rows(cut).Count));
            _ctx.Db.Stores.RemoveAll(s => s.StoreId == 1);
            Click(cut, 0, "Approve");

            _toasts.WaitForAssertion(() => Assert.NotEmpty(_toasts.FindAll(".blazored-toast")));
            cut.WaitForAssertion(() => Assert.Contains("Deny", Rows(cut)[0]));
        }
    }
}
