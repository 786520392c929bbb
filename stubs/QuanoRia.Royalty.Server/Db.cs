// Stand-in back end: the in-memory data it answers from, seeded from seed.json, with the fiscal
// calendar made by rule for any year.
using System.Text.Json;
using System.Text.Json.Serialization;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Sales;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Server
{
    public class StubUser : UserViewModel
    {
        public List<string> Permissions { get; set; } = new();
    }

    public class UserStore
    {
        public int User { get; set; }
        public int Store { get; set; }
        public int Auditory { get; set; }
    }

    public class StoredFile : BillingFileViewModel
    {
        [JsonIgnore]
        public byte[] Content { get; set; }
    }

    public class Db
    {
        public List<BrandViewModel> Brands { get; set; } = new();
        public List<StoreViewModel> Stores { get; set; } = new();
        public List<StubUser> Users { get; set; } = new();
        public List<UserStore> UserStores { get; set; } = new();
        public List<ReasonSalesViewModel> Reasons { get; set; } = new();
        public List<UnitSalesViewModel> Sales { get; set; } = new();
        public List<StoredFile> Files { get; set; } = new();
        public List<CommentsBillingPeriodViewModel> Comments { get; set; } = new();
        public List<StoreAdjustmentViewModel> Adjustments { get; set; } = new();

        static readonly AsyncLocal<DateTime?> movedToday = new();

        /// <summary>
        /// The real date. Only a test moves it, for its own calls alone.
        /// </summary>
        public static DateTime Today { get => movedToday.Value ?? DateTime.Today; set => movedToday.Value = value; }

        /// <summary>
        /// Loads the seed and fills daily sales by rule for every store from the start of last
        /// year until three days ago, so recent days are left to enter.
        /// </summary>
        public static Db Load(string path)
        {
            var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(path));
            foreach (var store in db.Stores)
            {
                for (var day = new DateTime(Today.Year - 1, 1, 1); day < Today.AddDays(-2); day = day.AddDays(1))
                {
                    var net = 800 + store.StoreNumber % 100 * 10 + (int)day.DayOfWeek * 75;
                    db.Sales.Add(new UnitSalesViewModel { StoreId = store.StoreId, SaleDate = day, NetSales = net, TotalChecks = net / 20, UserId = 1, ReasonCode = "" });
                }
            }
            return db;
        }

        public StoreViewModel WithBrand(StoreViewModel store)
        {
            var copy = Clone(store);
            var brand = Brands.First(b => b.BrandId == store.BrandId);
            copy.Brand = new BrandViewModel { BrandId = brand.BrandId, BrandCode = brand.BrandCode, BrandName = brand.BrandName };
            return copy;
        }

        public bool MayUse(int user, int store) => UserStores.Any(a => a.User == user && a.Store == store);

        /// <summary>
        /// The user's brands, each with only that user's stores.
        /// </summary>
        public List<BrandViewModel> UserBrands(int user)
        {
            var stores = Stores.Where(s => MayUse(user, s.StoreId)).OrderBy(s => s.StoreNumber).ToList();
            return Brands.Where(b => stores.Any(s => s.BrandId == b.BrandId))
                .Select(b => new BrandViewModel { BrandId = b.BrandId, BrandCode = b.BrandCode, BrandName = b.BrandName, Stores = stores.Where(s => s.BrandId == b.BrandId).Select(Clone).ToList() })
                .ToList();
        }

        /// <summary>
        /// A day can no longer change once it is more than a week old.
        /// </summary>
        public static bool DayClosed(DateTime day) => day.Date < Today.AddDays(-7);

        /// <summary>
        /// Fiscal year Y is calendar year Y, in weeks of seven days counted from January 1st, four
        /// weeks a period; the 53rd week falls in period 13 and ends on December 31st, so it has one
        /// day, or two in a leap year.
        /// </summary>
        public static DateTime FiscalYearStart(int year) => new DateTime(year, 1, 1);

        public static List<VwFiscalPeriodViewModel> FiscalWeeks(int year)
        {
            var weeks = new List<VwFiscalPeriodViewModel>();
            var end = FiscalYearStart(year + 1);
            var n = 0;
            for (var start = FiscalYearStart(year); start < end; start = start.AddDays(7), n++)
            {
                int period = Math.Min(n / 4 + 1, 13), week = n - (period - 1) * 4 + 1;
                var last = start.AddDays(6) < end ? start.AddDays(6) : end.AddDays(-1);
                weeks.Add(new VwFiscalPeriodViewModel
                {
                    PeriodId = $"{year}-{period}-{week}",
                    PeriodName = $"FY{year} P{period} W{week} ({start:MM/dd/yyyy} - {last:MM/dd/yyyy})",
                    year_code = year,
                    period_number = period,
                    week_period_number = week,
                    week_start_date = start,
                    week_end_date = last,
                    Closed = DayClosed(last)
                });
            }
            return weeks;
        }

        public static VwFiscalPeriodViewModel FiscalWeek(int year, int period, int week) =>
            FiscalWeeks(year).FirstOrDefault(w => w.period_number == period && w.week_period_number == week);

        /// <summary>
        /// The year's weeks begun by today, newest first, with the stores' saved and missing days.
        /// </summary>
        public List<VwFiscalPeriodViewModel> OfferedWeeks(int year, IEnumerable<int> stores)
        {
            var weeks = FiscalWeeks(year).Where(w => w.week_start_date <= Today).OrderByDescending(w => w.week_start_date).ToList();
            foreach (var week in weeks)
            {
                foreach (var store in stores)
                {
                    var days = WeekDays(week).Where(d => d <= Today).ToList();
                    var saved = Sales.Where(s => s.StoreId == store && days.Contains(s.SaleDate.Date)).ToList();
                    week.WeekRows += saved.Count;
                    week.SalesPending += days.Count(d => !saved.Any(s => s.SaleDate.Date == d && (s.NetSales > 0 || s.Reason > 0)));
                }
            }
            return weeks;
        }

        public static List<DateTime> WeekDays(VwFiscalPeriodViewModel week) =>
            Enumerable.Range(0, (week.week_end_date - week.week_start_date).Days + 1).Select(i => week.week_start_date.AddDays(i)).ToList();

        /// <summary>
        /// The days of a fiscal week, or none for a week the calendar does not have.
        /// </summary>
        public static List<DateTime> WeekDays(int year, int period, int week) =>
            FiscalWeek(year, period, week) is { } fiscalWeek ? WeekDays(fiscalWeek) : new();

        public int NextId<T>(List<T> list, Func<T, int> id) => list.Count == 0 ? 1 : list.Max(id) + 1;

        public static T Clone<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value));
    }
}
