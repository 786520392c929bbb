using System.Globalization;
using Blazored.Toast;
using Bunit;
using QuanoRia.Royalty.Client.Pages.Franchises;
using QuanoRia.Royalty.Client.Pages.Franchises.Partials;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Shared.Constants.Messages;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Radzen;
using Radzen.Blazor;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    public class StoreTabsTests : IDisposable
    {
        readonly AppContext _ctx = new();
        IRenderedComponent<RadzenComponents> _dialogs;
        IRenderedComponent<BlazoredToasts> _toasts;

        public void Dispose() => _ctx.Dispose();

        async Task<IRenderedComponent<StoreDetails>> OpenStore(string user, string number = "105")
        {
            await _ctx.SignIn(user);
            _dialogs = _ctx.Render<RadzenComponents>();
            _toasts = _ctx.Render<BlazoredToasts>();
            var cut = _ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, "NWG").Add(x => x.storeNumber, number));
            cut.WaitForAssertion(() => cut.FindComponent<BillingFiles>(), TimeSpan.FromSeconds(10));
            return cut;
        }

        static async Task SwitchWeek(IRenderedComponent<StoreDetails> cut, VwFiscalPeriodViewModel week)
        {
            var periods = cut.FindComponent<RadzenDropDown<string>>().Instance;
            await cut.InvokeAsync(() => periods.ValueChanged.InvokeAsync(week.PeriodId));
            await cut.InvokeAsync(() => periods.Change.InvokeAsync(week.PeriodId));
        }

        static VwFiscalPeriodViewModel ClosedWeek => Db.FiscalWeeks(DateTime.Today.Year).Last(w => w.Closed);
        static VwFiscalPeriodViewModel LastWeek => Db.FiscalWeeks(DateTime.Today.Year).Last(w => w.week_end_date < DateTime.Today);
        static VwFiscalPeriodViewModel CurrentWeek => Db.FiscalWeeks(DateTime.Today.Year).Last(w => w.week_start_date <= DateTime.Today);

        static string Note(IRenderedComponent<StoreDetails> cut) => cut.FindComponent<CommentsBillingPeriod>().Find("textarea").GetAttribute("value") ?? "";
        static decimal Amount(string shown) => decimal.Parse(shown, NumberStyles.Currency);

        /// <summary>
        /// Picks a file in the upload control and clicks what starts the upload. The browser's part
        /// is played here: it posts the picked file to the control's Url the moment Radzen.upload
        /// is called, and hands the answer to the control if it is still shown.
        /// </summary>
        async Task Upload(IRenderedComponent<RadzenUpload> upload, string name, int size, Func<Task> start)
        {
            string answer = null;
            _ctx.JSInterop.Setup<string>("Radzen.upload", i => answer == null && (answer = Task.Run(async () => await (await _ctx.Stub.CreateClient().PostAsync((string)i.Arguments[1],
                new MultipartFormDataContent { { new ByteArrayContent(new byte[size]), "file", name } })).Content.ReadAsStringAsync()).Result) != null);
            await upload.InvokeAsync(() => upload.Instance.OnChange(new[] { new PreviewFileInfo { Name = name, Size = size } }));
            await start();
            if (!upload.IsDisposed)
                await upload.InvokeAsync(() => upload.Instance.OnComplete(answer, false));
        }

        [Fact]
        public async Task SupportingDocuments_UploadedFilesAreListedDownloadedAndDeleted()
        {
            var cut = await OpenStore("franchisee");
            foreach (var (name, size) in new[] { ("sales.pdf", 2048), ("receipt.png", 1536) })
                await Upload(cut.FindComponent<RadzenUpload>(), name, size, () => cut.FindAll("button").First(b => b.TextContent.Trim() == "Upload").ClickAsync(new()));
            cut.WaitForAssertion(() => Assert.Contains("receipt.png", cut.FindComponent<BillingFiles>().Markup));
            Assert.Contains("2 KB", cut.Markup);
            Assert.Contains("1.5 KB", cut.Markup);

            var pdf = _ctx.Db.Files.First(f => f.FileName == "sales.pdf");
            cut.FindAll("button").First(b => b.TextContent.Contains("Download")).Click();
            Assert.Contains(_ctx.JSInterop.Invocations, i => i.Identifier == "eval" && i.Arguments[0].ToString().Contains($"DownloadFile/{pdf.BillingPeriodFileId}`"));
            var download = await _ctx.Stub.CreateClient().GetAsync($"api/franchises/DownloadFile/{pdf.BillingPeriodFileId}");
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
            Assert.Equal("inline", download.Content.Headers.ContentDisposition.DispositionType);

            cut.FindAll("button").First(b => b.TextContent.Contains("Delete")).Click();
            _dialogs.WaitForAssertion(() => _dialogs.FindAll("button").First(b => b.TextContent.Trim() == "Yes").Click());
            cut.WaitForAssertion(() => Assert.DoesNotContain("sales.pdf", cut.FindComponent<BillingFiles>().Markup));
            Assert.Contains(SuccessMessages.FileDeleted, _toasts.Markup);
            Assert.DoesNotContain(_ctx.Db.Files, f => f.FileName == "sales.pdf");
        }

        [Theory]
        [InlineData("viewer", "101", false)]
        [InlineData("franchisee", "105", true)]
        public async Task ClosedWeekOrReadOnlyPage_ShowsFilesAndNoteWithoutEditing(string user, string number, bool closedWeek)
        {
            var week = closedWeek ? ClosedWeek : CurrentWeek;
            var storeId = _ctx.Db.Stores.First(s => s.BrandId == 1 && s.StoreNumber == int.Parse(number)).StoreId;
            _ctx.Db.Files.Add(new StoredFile { BillingPeriodFileId = 1, StoreId = storeId, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, FileName = "kept.pdf", FileSize = 10 });
            var cut = await OpenStore(user, number);
            if (closedWeek)
                await SwitchWeek(cut, week);

            cut.WaitForAssertion(() => Assert.Contains("kept.pdf", cut.FindComponent<BillingFiles>().Markup));
            Assert.Empty(cut.FindComponents<RadzenUpload>());
            Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Contains("Delete") || b.TextContent.Contains("Save Comment"));
            Assert.True(cut.FindComponent<CommentsBillingPeriod>().Find("textarea").HasAttribute("disabled"));
        }

        [Fact]
        public async Task NoteComment_IsSavedAndShownAgainAfterReloadOrWeekSwitch()
        {
            var cut = await OpenStore("franchisee");
            cut.FindComponent<CommentsBillingPeriod>().Find("textarea").Change("Closed early on Monday");
            cut.FindAll("button").First(b => b.TextContent.Trim() == "Save Comment").Click();
            _toasts.WaitForAssertion(() => Assert.Contains(SuccessMessages.CommentSaved, _toasts.Markup));

            await SwitchWeek(cut, ClosedWeek);
            cut.WaitForAssertion(() => Assert.Equal("", Note(cut)));
            await SwitchWeek(cut, CurrentWeek);
            cut.WaitForAssertion(() => Assert.Equal("Closed early on Monday", Note(cut)));

            var reloaded = _ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, "NWG").Add(x => x.storeNumber, "105"));
            reloaded.WaitForAssertion(() => Assert.Equal("Closed early on Monday", Note(reloaded)), TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task AdjustDialog_SavesAmountsAndSupportDocument()
        {
            var cut = await OpenStore("franchisee");
            await SwitchWeek(cut, LastWeek);
            var net = _ctx.Db.Sales.Where(s => s.StoreId == 2 && Db.WeekDays(LastWeek).Contains(s.SaleDate)).Sum(s => s.NetSales).Value;
            cut.FindAll("button").First(b => b.TextContent.Contains("Adjust")).Click();
            var dialog = _dialogs.WaitForElement("form");
            Assert.True(_dialogs.Find("input[name=TxtTotalNetSales]").HasAttribute("disabled"));

            dialog.Submit();
            _toasts.WaitForAssertion(() => Assert.Contains("You must complete one of the amounts fields.", _toasts.Markup));

            _dialogs.Find("input[name=TxtAdjustAmount]").Change("-50");
            Assert.True(_dialogs.Find("input[name=TxtTotalAdjust]").HasAttribute("disabled"));
            var upload = _dialogs.FindComponent<RadzenUpload>();
            await Upload(upload, "support.pdf", 4096, () => _dialogs.Find("form").SubmitAsync());

            var saved = Assert.Single(_ctx.Db.Adjustments);
            Assert.Equal((-50m, net - 50m, "support.pdf"), (saved.AdjustmentAmount.Value, saved.TotalAdjustment.Value, _ctx.Db.Files.Single(f => f.BillingPeriodFileId == saved.BillingPeriodFileId).FileName));
            cut.WaitForAssertion(() => Assert.Equal(-50m, Amount(cut.Find("#txtAdjustmentAmount").TextContent)));
            Assert.Equal(net - 50m, Amount(cut.Find("#txtTotalAdjustmentAmount").TextContent));
            cut.WaitForAssertion(() => Assert.Contains("support.pdf", cut.FindComponent<BillingFiles>().Markup));
            Assert.Contains("support.pdf", cut.FindComponent<AdjustmentHistory>().Markup);
        }

        [Fact]
        public async Task AdjustmentHistory_ListsTheWeeksRequestsWithFileAndStatus()
        {
            var week = CurrentWeek;
            _ctx.Db.Files.Add(new StoredFile { BillingPeriodFileId = 7, StoreId = 2, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, FileName = "proof.png", FileSize = 10 });
            foreach (var (id, amount, status, active) in new[] { (1, 25m, -1, false), (2, 40m, 0, true) })
                _ctx.Db.Adjustments.Add(new StoreAdjustmentViewModel { AdjustmentId = id, StoreId = 2, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, AdjustmentAmount = amount, TotalAdjustment = 1000 + amount, IsApproved = status, IsActive = active, DeniedComment = status < 0 ? "Receipt missing" : null, ApprovedDeniedDate = status < 0 ? DateTime.Today : null, BillingPeriodFileId = active ? 7 : null, DateCreated = DateTime.Now.AddHours(id) });
            var cut = await OpenStore("franchisee");

            var history = cut.FindComponent<AdjustmentHistory>();
            var rows = history.FindAll("tbody tr").Select(r => r.TextContent).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Contains("$40.00", rows[0]); Assert.Contains("$1,040.00", rows[0]); Assert.Contains("proof.png", rows[0]); Assert.Contains(StatusLabels.AdjustPendingApproval, rows[0]);
            Assert.Contains(StatusLabels.AdjustDenied, rows[1]); Assert.Contains("Receipt missing", rows[1]);
            history.FindAll("button").First(b => b.TextContent.Trim() == "proof.png").Click();
            history.WaitForAssertion(() => Assert.Contains(_ctx.JSInterop.Invocations, i => i.Identifier == "eval" && i.Arguments[0].ToString().Contains("DownloadFile/7`")), TimeSpan.FromSeconds(2));
        }

        [Theory]
        [InlineData("notes.txt", 1000, 0, ErrorMessages.FileTypeNotAllowed)]
        [InlineData("scan.pdf", 6 * 1024 * 1024, 5 * 1024 * 1024, ErrorMessages.FileSizesExceed)]
        [InlineData("scan.PDF", 5 * 1024 * 1024, 5 * 1024 * 1024, null)]
        public async Task FileChecks_RefuseOtherTypesAndTotalsPastTenMegabytes(string name, int size, int listed, string warning)
        {
            _toasts = _ctx.Render<BlazoredToasts>();
            var cut = _ctx.Render<BillingFiles>(p => p.Add(x => x._periodClosed, false).Add(x => x._BillingPeriod, new())
                .Add(x => x._billingFiles, new List<BillingFileViewModel> { new() { FileName = "listed.pdf", FileSize = listed } }));
            await cut.InvokeAsync(() => cut.FindComponent<RadzenUpload>().Instance.OnChange(new[] { new PreviewFileInfo { Name = name, Size = size } }));

            if (warning != null)
                Assert.Contains(warning, _toasts.Markup);
            Assert.Equal(warning == null, cut.FindAll("button").Any(b => b.TextContent.Trim() == "Upload"));
        }

        [Theory]
        [InlineData("TxtAdjustAmount", "-50", -50, 1150)]
        [InlineData("TxtTotalAdjust", "1250", 50, 1250)]
        public void AdjustDialog_CalculatesTheMissingAmountAndLocksItsField(string field, string typed, decimal amount, decimal total)
        {
            var cut = _ctx.Render<StoreAdjustments>(p => p.Add(x => x._totalNetSales, 1200m).Add(x => x._store, 2).Add(x => x._StoreAdjustmentModel, new StoreAdjustmentViewModel()));
            cut.Find($"input[name={field}]").Change(typed);

            var model = cut.Instance._StoreAdjustmentModel;
            Assert.Equal((amount, total), (model.AdjustmentAmount, model.TotalAdjustment));
            Assert.True(cut.Find($"input[name={(field == "TxtTotalAdjust" ? "TxtAdjustAmount" : "TxtTotalAdjust")}]").HasAttribute("disabled"));
        }

        [Fact]
        public async Task NewRequestAfterADecidedOne_IsTheWeeksOnlyActiveAdjustment()
        {
            await _ctx.SignIn("franchisee");
            _ctx.Render<RadzenComponents>();
            _ctx.Db.Adjustments.Add(new StoreAdjustmentViewModel { AdjustmentId = 1, StoreId = 2, FiscalYear = 2024, FiscalPeriod = 3, FiscalWeek = 2, AdjustmentAmount = 5, TotalAdjustment = 105, IsApproved = -1, IsActive = true });
            var cut = _ctx.Render<StoreAdjustments>(p => p.Add(x => x._totalNetSales, 100m).Add(x => x._store, 2).Add(x => x._year, 2024).Add(x => x._period, 3).Add(x => x._week, 2)
                .Add(x => x._StoreAdjustmentModel, Db.Clone(_ctx.Db.Adjustments[0])));
            cut.Find("input[name=TxtAdjustAmount]").Change("20");
            await cut.Find("form").SubmitAsync();

            cut.WaitForAssertion(() => Assert.Equal(2, _ctx.Db.Adjustments.Count));
            Assert.Equal(120m, Assert.Single(_ctx.Db.Adjustments, a => a.IsActive).TotalAdjustment);
        }
    }
}
