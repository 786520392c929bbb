/*
 * Checks the store page's tabs and dialogs: supporting files, the billing-period note, adjustment
 * requests with their history, and the file type and size checks. xUnit creates a new instance for
 * each test, so each test gets its own AppContext, and the constructor moves Db.Today back so that
 * finished and closed weeks exist. OpenStore signs in and renders the dialog and toast hosts
 * before the page, and SwitchWeek drives the period dropdown as a selection does. Upload plays the
 * browser side of a file upload: it posts the bytes to the server stub when the control asks the
 * browser to send them, and it leaves the test to decide when the upload completes.
 */
using System.Globalization;
using Blazored.Toast;
using Bunit;
using Microsoft.AspNetCore.Components;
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

        /// <summary>
        /// Db.Today is static, so this setting also stays in place for tests that run later.
        /// </summary>
        public StoreTabsTests() => Db.Today = AppContext.DayWithPastWeeks;

        public void Dispose() => _ctx.Dispose();

        /// <summary>
        /// The default store 105 is paired with StoreId 2 in these tests, which is the store the
        /// seeded file and adjustment rows use.
        /// </summary>
        async Task<IRenderedComponent<StoreDetails>> OpenStore(string user, string number = "105")
        {
            await _ctx.SignIn(user);
            _dialogs = _ctx.Render<RadzenComponents>();
            _toasts = _ctx.Render<BlazoredToasts>();
            var cut = _ctx.Render<StoreDetails>(p => p.Add(x => x.brandCode, "NWG").Add(x => x.storeNumber, number));
            // FindComponent throws until BillingFiles has rendered, so the wait retries it for up
            // to ten seconds; after that the tabs can be used.
            cut.WaitForAssertion(() => cut.FindComponent<BillingFiles>(), TimeSpan.FromSeconds(10));
            return cut;
        }

        static async Task SwitchWeek(IRenderedComponent<StoreDetails> cut, VwFiscalPeriodViewModel week)
        {
            // Both callbacks run on the renderer's dispatcher, and the bound value is updated
            // before the change handler runs.
            var periods = cut.FindComponent<RadzenDropDown<string>>().Instance;
            await cut.InvokeAsync(() => periods.ValueChanged.InvokeAsync(week.PeriodId));
            await cut.InvokeAsync(() => periods.Change.InvokeAsync(week.PeriodId));
        }

        /// <summary>
        /// Weeks of the real current year, filtered below against Db.Today; Last throws when no
        /// week matches.
        /// </summary>
        static List<VwFiscalPeriodViewModel> Weeks => Db.FiscalWeeks(DateTime.Today.Year);
        /// <summary>
        /// ClosedWeek is the latest week marked closed, LastWeek the latest that ended before
        /// Db.Today, and CurrentWeek the latest that started on or before it.
        /// </summary>
        static VwFiscalPeriodViewModel ClosedWeek => Weeks.Last(w => w.Closed);
        static VwFiscalPeriodViewModel LastWeek => Weeks.Last(w => w.week_end_date < Db.Today);
        static VwFiscalPeriodViewModel CurrentWeek => Weeks.Last(w => w.week_start_date <= Db.Today);
        /// <summary>
        /// A stored file row for a store and fiscal week, always with a size of 10.
        /// </summary>
        static StoredFile File(int id, int store, VwFiscalPeriodViewModel week, string name) => new() { BillingPeriodFileId = id, StoreId = store, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, FileName = name, FileSize = 10 };
        /// <summary>
        /// Matches the end of the trimmed text, so any text before the label is ignored, and First
        /// takes the earliest match, which is the first row's button where several repeat.
        /// </summary>
        static AngleSharp.Dom.IElement Button(IRenderedComponent<IComponent> part, string text) => part.FindAll("button").First(b => b.TextContent.Trim().EndsWith(text));
        /// <summary>
        /// The backtick after the id closes the match, so file 1 does not match a script for
        /// DownloadFile/12.
        /// </summary>
        bool Opened(int file) => _ctx.JSInterop.Invocations.Any(i => i.Identifier == "eval" && i.Arguments[0].ToString().Contains($"DownloadFile/{file}`"));

        /// <summary>
        /// A missing value attribute reads as an empty note.
        /// </summary>
        static string Note(IRenderedComponent<StoreDetails> cut) => cut.FindComponent<CommentsBillingPeriod>().Find("textarea").GetAttribute("value") ?? "";
        static decimal Amount(string shown) => decimal.Parse(shown, NumberStyles.Currency);

        // Picks a file and starts the upload; plays the browser: posts the file to the control's Url
        // when Radzen.upload is called. Returns the completion, which hands the answer back.
        async Task<Func<Task>> Upload(IRenderedComponent<RadzenUpload> upload, string name, int size, Func<Task> start)
        {
            // answer holds the server's reply and also guards the handler, which matches only the
            // first Radzen.upload call.
            string answer = null;
            // The matcher itself does the upload: it posts a zero-filled array of the given size
            // as the multipart field "file" to the URL in argument 1, blocks until the reply text
            // arrives and stores it, and then matches, so the interop call returns "".
            _ctx.JSInterop.Setup<string>("Radzen.upload", i => answer == null && (answer = Task.Run(async () => await (await _ctx.Stub.CreateClient().PostAsync((string)i.Arguments[1],
                new MultipartFormDataContent { { new ByteArrayContent(new byte[size]), "file", name } })).Content.ReadAsStringAsync()).Result) != null).SetResult("");
            // OnChange with a preview makes the control see a picked file before start triggers
            // the send.
            await upload.InvokeAsync(() => upload.Instance.OnChange(new[] { new PreviewFileInfo { Name = name, Size = size } }));
            await start();
            // Completion is held back and returned so that the test can check state while the
            // upload is still open.
            return () => upload.InvokeAsync(() => upload.Instance.OnComplete(answer, false));
        }

        [Fact]
        public async Task SupportingDocuments_UploadedFilesAreListedDownloadedAndDeleted()
        {
            var cut = await OpenStore("franchisee");
            // Each file is uploaded and completed at once, one after the other.
            foreach (var (name, size) in new[] { ("sales.pdf", 2048), ("receipt.png", 1536) })
                await (await Upload(cut.FindComponent<RadzenUpload>(), name, size, () => Button(cut, "Upload").ClickAsync(new())))();
            cut.WaitForAssertion(() => Assert.Contains("receipt.png", cut.FindComponent<BillingFiles>().Markup));
            // Sizes are shown in KB with a decimal only where needed: 2048 bytes as 2 KB and 1536
            // as 1.5 KB.
            Assert.Contains("2 KB", cut.Markup);
            Assert.Contains("1.5 KB", cut.Markup);

            // The first listed file must carry id 1 in its download URL.
            Button(cut, "Download").Click();
            Assert.True(Opened(1));

            Button(cut, "Delete").Click();
            // Deleting asks for confirmation, and the click on Yes is retried until the dialog
            // shows.
            _dialogs.WaitForAssertion(() => Button(_dialogs, "Yes").Click());
            cut.WaitForAssertion(() => Assert.DoesNotContain("sales.pdf", cut.FindComponent<BillingFiles>().Markup));
            Assert.Contains(SuccessMessages.FileDeleted, _toasts.Markup);
        }

        [Theory]
        [InlineData("viewer", "101", 1, false)]
        [InlineData("franchisee", "105", 2, true)]
        public async Task ClosedWeekOrReadOnlyPage_ShowsFilesAndNoteWithoutEditing(string user, string number, int store, bool closedWeek)
        {
            // The viewer reads store 101 (StoreId 1) in the current week; the franchisee reads
            // store 105 (StoreId 2) in a closed week, reached by switching.
            var week = closedWeek ? ClosedWeek : CurrentWeek;
            _ctx.Db.Files.Add(File(1, store, week, "kept.pdf"));
            var cut = await OpenStore(user, number);
            if (closedWeek)
                await SwitchWeek(cut, week);

            cut.WaitForAssertion(() => Assert.Contains("kept.pdf", cut.FindComponent<BillingFiles>().Markup));
            Assert.Empty(cut.FindComponents<RadzenUpload>());
            // Neither case may offer delete or comment saving, and the note box must be disabled.
            Assert.DoesNotContain(cut.FindAll("button"), b => b.TextContent.Contains("Delete") || b.TextContent.Contains("Save Comment"));
            Assert.True(cut.FindComponent<CommentsBillingPeriod>().Find("textarea").HasAttribute("disabled"));
        }

        [Fact]
        public async Task NoteComment_IsSavedAndShownAgainAfterReloadOrWeekSwitch()
        {
            var cut = await OpenStore("franchisee");
            await cut.InvokeAsync(() => cut.FindComponent<CommentsBillingPeriod>().Find("textarea").Change("Closed early on Monday"));
            Button(cut, "Save Comment").Click();
            _toasts.WaitForAssertion(() => Assert.Contains(SuccessMessages.CommentSaved, _toasts.Markup));

            // Notes belong to a store and week: the closed week shows none, and going back to the
            // current week shows the saved text.
            await SwitchWeek(cut, ClosedWeek);
            cut.WaitForAssertion(() => Assert.Equal("", Note(cut)));
            await SwitchWeek(cut, CurrentWeek);
            cut.WaitForAssertion(() => Assert.Equal("Closed early on Monday", Note(cut)));

            // A second OpenStore signs in again and renders a new page, which must load the note
            // from storage.
            Assert.Equal("Closed early on Monday", Note(await OpenStore("franchisee")));
        }

        [Fact]
        public async Task AdjustDialog_SavesAmountsAndSupportDocument()
        {
            var cut = await OpenStore("franchisee");
            // The adjustment is made on the last finished week.
            await SwitchWeek(cut, LastWeek);
            Button(cut, "Adjust").Click();
            _dialogs.WaitForElement("form");
            // The net sales come from the dialog's own field, which cannot be edited.
            var net = _dialogs.FindComponent<StoreAdjustments>().Instance._totalNetSales;
            Assert.True(_dialogs.Find("input[name=TxtTotalNetSales]").HasAttribute("disabled"));

            // An empty submit is refused with a toast asking for one of the amounts.
            await _dialogs.InvokeAsync(() => _dialogs.Find("form").Submit());
            _toasts.WaitForAssertion(() => Assert.Contains("You must complete one of the amounts fields.", _toasts.Markup));

            // Typing the adjustment locks the total field, which is then derived from it.
            await _dialogs.InvokeAsync(() => _dialogs.Find("input[name=TxtAdjustAmount]").Change("-50"));
            Assert.True(_dialogs.Find("input[name=TxtTotalAdjust]").HasAttribute("disabled"));
            // The submit starts the support file's upload, and Upload returns before the upload
            // completes.
            var complete = await Upload(_dialogs.FindComponent<RadzenUpload>(), "support.pdf", 4096, () => _dialogs.InvokeAsync(() => _dialogs.Find("form").SubmitAsync()));

            // The adjustment is stored before the file finishes, so with a net of 1200 it holds
            // -50 and 1150 while the dialog is still open.
            Assert.Equal((-50m, net - 50m), (_ctx.Db.Adjustments.Single().AdjustmentAmount, _ctx.Db.Adjustments.Single().TotalAdjustment));
            Assert.Single(_dialogs.FindAll("form"));
            // Completing the upload closes the dialog; the page then shows the new amounts and
            // lists the file among the week's files and in the adjustment history.
            await complete();
            _dialogs.WaitForAssertion(() => Assert.Empty(_dialogs.FindAll("form")));
            cut.WaitForAssertion(() => Assert.Equal(-50m, Amount(cut.Find("#txtAdjustmentAmount").TextContent)));
            Assert.Equal(net - 50m, Amount(cut.Find("#txtTotalAdjustmentAmount").TextContent));
            cut.WaitForAssertion(() => Assert.Contains("support.pdf", cut.FindComponent<BillingFiles>().Markup));
            cut.WaitForAssertion(() => Assert.Contains("support.pdf", cut.FindComponent<AdjustmentHistory>().Markup));
        }

        [Fact]
        public async Task AdjustDialog_CancelLeavesTheSavedFiguresAndSavingWithoutAFileClosesAtOnce()
        {
            var week = LastWeek;
            // A saved adjustment of 25 with a total of 1025 already exists for store 2 in the last
            // finished week.
            _ctx.Db.Adjustments.Add(new() { AdjustmentId = 1, StoreId = 2, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, AdjustmentAmount = 25, TotalAdjustment = 1025, IsActive = true });
            var cut = await OpenStore("franchisee");
            await SwitchWeek(cut, week);
            // The first pass cancels and must leave 25 shown; the second saves 100 without a file,
            // and the dialog must close with no upload step.
            foreach (var save in new[] { false, true })
            {
                cut.WaitForAssertion(() => Button(cut, "Adjust").Click());
                _dialogs.WaitForElement("form");
                await _dialogs.InvokeAsync(() => _dialogs.Find("input[name=TxtAdjustAmount]").Change("100"));
                await _dialogs.InvokeAsync(() => save ? _dialogs.Find("form").SubmitAsync() : Button(_dialogs, "Cancel").ClickAsync(new()));
                _dialogs.WaitForAssertion(() => Assert.Empty(_dialogs.FindAll("form")));
                cut.WaitForAssertion(() => Assert.Equal(save ? 100m : 25m, Amount(cut.Find("#txtAdjustmentAmount").TextContent)));
            }
            cut.WaitForAssertion(() => Assert.Contains("$100.00", cut.FindComponent<AdjustmentHistory>().Markup));
        }

        [Fact]
        public async Task AdjustmentHistory_ListsTheWeeksRequestsWithFileAndStatus()
        {
            var week = CurrentWeek;
            _ctx.Db.Files.Add(File(7, 2, week, "proof.png"));
            // Adjustment 1 is denied (-1), inactive and carries a comment; adjustment 2 is pending
            // (0), active, has file 7 and was created an hour later.
            foreach (var (id, amount, status) in new[] { (1, 25m, -1), (2, 40m, 0) })
                _ctx.Db.Adjustments.Add(new() { AdjustmentId = id, StoreId = 2, FiscalYear = week.year_code, FiscalPeriod = week.period_number, FiscalWeek = week.week_period_number, AdjustmentAmount = amount, TotalAdjustment = 1000 + amount, IsApproved = status, IsActive = status == 0, DeniedComment = status < 0 ? "Receipt missing" : null, BillingPeriodFileId = status == 0 ? 7 : null, DateCreated = DateTime.Now.AddHours(id) });
            var cut = await OpenStore("franchisee");

            var history = cut.FindComponent<AdjustmentHistory>();
            // The newer request must be in the first row, so the history lists newest first.
            var rows = history.FindAll("tbody tr").Select(r => r.TextContent).ToList();
            Assert.All(new[] { "$40.00", "$1,040.00", "proof.png", StatusLabels.AdjustPendingApproval }, text => Assert.Contains(text, rows[0]));
            Assert.All(new[] { StatusLabels.AdjustDenied, "Receipt missing" }, text => Assert.Contains(text, rows[1]));
            // The file name is a button that must download file 7.
            Button(history, "proof.png").Click();
            history.WaitForAssertion(() => Assert.True(Opened(7)));
        }

        [Theory]
        [InlineData("notes.txt", 1000, 0, ErrorMessages.FileTypeNotAllowed)]
        [InlineData("scan.pdf", 6 * 1024 * 1024, 5 * 1024 * 1024, ErrorMessages.FileSizesExceed)]
        [InlineData("scan.PDF", 5 * 1024 * 1024, 5 * 1024 * 1024, null)]
        public async Task FileChecks_RefuseOtherTypesAndTotalsPastTenMegabytes(string name, int size, int listed, string warning)
        {
            _toasts = _ctx.Render<BlazoredToasts>();
            // BillingFiles is rendered alone with an open period and one listed file whose size
            // counts toward the limit.
            var cut = _ctx.Render<BillingFiles>(p => p.Add(x => x._periodClosed, false).Add(x => x._BillingPeriod, new())
                .Add(x => x._billingFiles, new List<BillingFileViewModel> { new() { FileName = "listed.pdf", FileSize = listed } }));
            // Picking a file runs the checks at once: a .txt is refused whatever its size; 6 MB on
            // top of 5 MB listed makes 11 MB and is refused; 5 MB plus 5 MB is exactly 10 MB and
            // passes, with an upper-case extension.
            await cut.InvokeAsync(() => cut.FindComponent<RadzenUpload>().Instance.OnChange(new[] { new PreviewFileInfo { Name = name, Size = size } }));

            if (warning != null)
                Assert.Contains(warning, _toasts.Markup);
            // The Upload button must appear only when the pick passed every check.
            Assert.Equal(warning == null, cut.FindAll("button").Any(b => b.TextContent.Trim() == "Upload"));
        }

        [Theory]
        [InlineData("TxtAdjustAmount", "-50", -50, 1150)]
        [InlineData("TxtTotalAdjust", "1250", 50, 1250)]
        public async Task AdjustDialog_CalculatesTheMissingAmountAndLocksItsField(string field, string typed, decimal amount, decimal total)
        {
            // With 1200 net sales, an adjustment of -50 gives a total of 1150, and a total of 1250
            // gives an adjustment of 50.
            var cut = _ctx.Render<StoreAdjustments>(p => p.Add(x => x._totalNetSales, 1200m));
            await cut.InvokeAsync(() => cut.Find($"input[name={field}]").Change(typed));

            var model = cut.Instance._StoreAdjustmentModel;
            Assert.Equal((amount, total), (model.AdjustmentAmount, model.TotalAdjustment));
            // The derived field is the one that must be disabled.
            Assert.True(cut.Find($"input[name={(field == "TxtTotalAdjust" ? "TxtAdjustAmount" : "TxtTotalAdjust")}]").HasAttribute("disabled"));
        }

        [Fact]
        public async Task NewRequestAfterADecidedOne_IsTheWeeksOnlyActiveAdjustment()
        {
            // The week already has a request that was denied (-1) but is still marked active.
            _ctx.Db.Adjustments.Add(new() { AdjustmentId = 1, StoreId = 2, FiscalYear = 2024, FiscalPeriod = 3, FiscalWeek = 2, IsApproved = -1, IsActive = true });
            // The dialog starts from that request's values.
            var cut = _ctx.Render<StoreAdjustments>(p => p.Add(x => x._totalNetSales, 100m).Add(x => x._StoreAdjustmentModel, Db.Clone(_ctx.Db.Adjustments[0])));
            await cut.InvokeAsync(() => cut.Find("input[name=TxtAdjustAmount]").Change("20"));
            await cut.Find("form").SubmitAsync();

            // Submitting must add a second row rather than change the first, and only the new one,
            // 100 plus 20, may stay active.
            cut.WaitForAssertion(() => Assert.Equal(2, _ctx.Db.Adjustments.Count));
            Assert.Equal(120m, Assert.Single(_ctx.Db.Adjustments, a => a.IsActive).TotalAdjustment);
        }
    }
}
