using ClosedXML.Excel;
using Microsoft.Extensions.DependencyInjection;
using QuanoRia.Royalty.Client.Services.Interfaces;
using QuanoRia.Royalty.Server;
using QuanoRia.Royalty.Server.Api;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Constants.Storage;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using Xunit;

namespace QuanoRia.Royalty.Tests
{
    /// <summary>
    /// The calls of IFranchisesService that no page makes, through the client's FranchisesService
    /// against the stand-in back end.
    /// </summary>
    public class FranchisesServiceTests : IDisposable
    {
        private readonly AppContext _ctx = new();
        private IFranchisesService Service => _ctx.Services.GetRequiredService<IFranchisesService>();

        public void Dispose() => _ctx.Dispose();

        private StoreAdjustmentViewModel Adjust(int week, decimal amount) =>
            AdjustmentsApi.Save(_ctx.Db, new StoreAdjustmentViewModel { StoreId = 2, FiscalYear = 2025, FiscalPeriod = 4, FiscalWeek = week, AdjustmentAmount = amount });

        [Fact]
        public async Task GetStore_ReturnsTheStoreWithItsBrand_OrFailsForAnUnknownId()
        {
            var store = await Service.GetStore(new GetStoreRequest { Store = 3 });
            Assert.Equal(("NWG310", "NWG"), (store.Data.StoreCode, store.Data.Brand.BrandCode));

            var unknown = await Service.GetStore(new GetStoreRequest { Store = 99 });
            Assert.False(unknown.Success);
            Assert.Contains("99", unknown.Message);
        }

        [Theory]
        [InlineData("CTG", 105, 5, 4)]
        [InlineData("NWG", 105, 5, 2)]
        [InlineData("FBK", 12, 2, 6)]
        public async Task GetStoreByCode_FindsTheStoreWhateverTheUser(string brand, int number, int user, int expected)
        {
            var store = await Service.GetStoreByCode(new GetStoreByCodeRequest { BrandCode = brand, StoreNumber = number, User = user });
            Assert.Equal(expected, store.Data.StoreId);
            Assert.Equal(brand, store.Data.Brand.BrandCode);
        }

        [Fact]
        public async Task GetStoreByCode_FailsForAnUnknownStore()
        {
            var store = await Service.GetStoreByCode(new GetStoreByCodeRequest { BrandCode = "FBK", StoreNumber = 101 });
            Assert.False(store.Success);
        }

        [Fact]
        public async Task GetFiscalPeriodByYear_OffersThisYearsWeeksUpToToday_NewestFirst()
        {
            var weeks = (await Service.GetFiscalPeriodByYear()).Data;
            var expected = Db.FiscalWeeks(Db.Today.Year).Where(w => w.week_start_date <= Db.Today).Select(w => w.PeriodId).Reverse();
            Assert.Equal(expected, weeks.Select(w => w.PeriodId));
            Assert.True(weeks[0].week_start_date <= Db.Today && Db.Today <= weeks[0].week_end_date);
        }

        [Fact]
        public async Task GetFiscalCalendarByPeriodWeek_ReturnsTheSevenDays_OrFailsForAnUnknownWeek()
        {
            var days = (await Service.GetFiscalCalendarByPeriodWeek(new GetFiscalCalendarByPeriodWeekRequest { Year = 2025, Period = 2, Week = 3 })).Data;
            var week = Db.FiscalWeek(2025, 2, 3);
            Assert.Equal(Db.WeekDays(week), days.Select(d => d.calendar_date));
            Assert.All(days, d => Assert.Equal((2025, 2, 3), (d.year_code, d.period_number, d.week_period_number)));

            var unknown = await Service.GetFiscalCalendarByPeriodWeek(new GetFiscalCalendarByPeriodWeekRequest { Year = 2025, Period = 2, Week = 5 });
            Assert.False(unknown.Success);
        }

        [Fact]
        public async Task UpdateStorePermission_GrantsAndRemovesAccess_SeenInBrandsByUserAndTheSidebarsStores()
        {
            Assert.True((await Service.UpdateStorePermission(new StorePermissionRequest { User = 2, Store = 6, Access = true })).Data);
            var brands = (await Service.GetBrandsByUser(new GetBrandsByUserRequest { User = 2 })).Data;
            Assert.Equal([6], brands.Single(b => b.BrandCode == "FBK").Stores.Select(s => s.StoreId));
            await _ctx.SignIn("franchisee");
            Assert.Contains("FBK012", _ctx.Storage.Items[StorageConstants.Local.UserStores]);

            await Service.UpdateStorePermission(new StorePermissionRequest { User = 2, Store = 1, Access = false });
            brands = (await Service.GetBrandsByUser(new GetBrandsByUserRequest { User = 2 })).Data;
            Assert.Equal([2], brands.Single(b => b.BrandCode == "NWG").Stores.Select(s => s.StoreId));
        }

        [Theory]
        [InlineData(4, null, new[] { "admin", "approver", "franchisee", "viewer" })]
        [InlineData(5, null, new[] { "admin", "approver" })]
        [InlineData(null, 3, new[] { "admin" })]
        public async Task GetUsersByStoreBrand_ListsUsersWithAccessToTheStoreOrAnyStoreOfTheBrand(int? store, int? brand, string[] expected)
        {
            var users = (await Service.GetUsersByStoreBrand(new GetUsersByStoreBrandRequest { Store = store, Brand = brand })).Data;
            Assert.Equal(expected, users.Select(u => u.Username));
        }

        [Fact]
        public async Task ProcessUsersByStorePermissions_GivesTheListedUsersAccessOnce()
        {
            Assert.True((await Service.ProcessUsersByStorePermissions(new StoreUsersAccessViewModel { Store = 6, Users = [2, 3, 1] })).Data);
            Assert.Equal([1, 2, 3], _ctx.Db.UserStores.Where(a => a.Store == 6).Select(a => a.User).Order());
        }

        [Fact]
        public async Task GetAdjustments_ReturnsTheStoreWeeksAdjustmentsNewestFirst()
        {
            var older = Adjust(1, 50);
            older.DateCreated = DateTime.Now.AddDays(-1);
            var newer = Adjust(1, 80);
            Adjust(2, 10);

            var list = (await Service.GetAdjustments(new GetStoreAdjustmentsRequest { store = 2, year = 2025, period = 4, week = 1 })).Data;
            Assert.Equal([newer.AdjustmentId, older.AdjustmentId], list.Select(a => a.AdjustmentId));
            Assert.Equal("NWG105", list[0].Store.StoreCode);
        }

        [Fact]
        public async Task GetActiveAdjustments_ReturnsTheStoreWeeksActiveOne_OrNone()
        {
            Adjust(1, 50);
            var newer = Adjust(1, 80);

            var active = await Service.GetActiveAdjustments(new GetActiveStoreAdjustmentsRequest { store = 2, year = 2025, period = 4, week = 1 });
            Assert.Equal((newer.AdjustmentId, 80m), (active.Data.AdjustmentId, active.Data.AdjustmentAmount));
            var none = await Service.GetActiveAdjustments(new GetActiveStoreAdjustmentsRequest { store = 2, year = 2025, period = 4, week = 3 });
            Assert.True(none.Success);
            Assert.Null(none.Data);
        }

        [Fact]
        public async Task ExportUsersStoreExcel_ListsTheBrandsStoresWithTheirUsers_OrNotFoundForAnUnknownBrand()
        {
            Service.ExportUsersStoreExcel("CTG");
            Assert.Contains($"{FranchisesEndPoints.ExportUsersStoreExcel}?brandCode=CTG", _ctx.JSInterop.Invocations.Single().Arguments[0].ToString());

            var client = _ctx.Stub.CreateClient();
            var response = await client.GetAsync($"{FranchisesEndPoints.ExportUsersStoreExcel}?brandCode=CTG");
            Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);

            using var workbook = new XLWorkbook(await response.Content.ReadAsStreamAsync());
            var rows = workbook.Worksheet(1).RowsUsed().Skip(1).Select(r => $"{r.Cell(2).GetString()} {r.Cell(4).GetString()}");
            Assert.Equal(["CTG105 admin", "CTG105 approver", "CTG105 franchisee", "CTG105 viewer", "CTG220 admin", "CTG220 approver"], rows);

            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await client.GetAsync($"{FranchisesEndPoints.ExportUsersStoreExcel}?brandCode=XYZ")).StatusCode);
        }
    }
}
