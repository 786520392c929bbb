// Stand-in back end: part of the API the client calls, answered from the in-memory Db.
using ClosedXML.Excel;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;

namespace QuanoRia.Royalty.Server.Api
{
    public static class BrandApi
    {
        public static void Map(WebApplication app)
        {
            app.MapPost(FranchisesEndPoints.GetBrandByUserCode, (Db db, GetBrandByCodeRequest request) =>
            {
                var brand = db.UserBrands(request.User).FirstOrDefault(b => SameCode(b, request.BrandCode));
                return brand == null
                    ? new ServiceResponse<BrandViewModel> { Success = false, Message = $"The brand '{request.BrandCode}' was not found." }
                    : new ServiceResponse<BrandViewModel> { Data = brand };
            });

            app.MapPost(FranchisesEndPoints.GetFiscalPeriodBrandByYear, (Db db, GetFiscalPeriodBrandByYearRequest request) =>
                new ServiceResponse<List<VwFiscalPeriodViewModel>> { Data = db.OfferedWeeks(request.Year, BrandStores(db, request.BrandCode).Select(s => s.StoreId)) });

            app.MapPost(FranchisesEndPoints.GetStoreSalesByUserBrandCode, (Db db, GetBrandStoresSalesRequest request) =>
                new ServiceResponse<List<StoreViewModel>>
                {
                    Data = db.Stores.Where(s => s.BrandId == request.brand && db.MayUse(request.user, s.StoreId)).OrderBy(s => s.StoreNumber).Select(s =>
                    {
                        var store = db.WithBrand(s);
                        store.NetSales = WeekNetSales(db, s.StoreId, request.year, request.period, request.week);
                        var active = db.Adjustments.FirstOrDefault(a => a.IsActive && a.StoreId == s.StoreId && a.FiscalYear == request.year && a.FiscalPeriod == request.period && a.FiscalWeek == request.week);
                        store.Adjustment = active != null ? AdjustmentsApi.Full(db, active)
                            : new StoreAdjustmentViewModel { StoreId = s.StoreId, FiscalYear = request.year, FiscalPeriod = request.period, FiscalWeek = request.week, TotalNetSales = store.NetSales.Value };
                        return store;
                    }).ToList()
                });

            app.MapPost(FranchisesEndPoints.SaveBatchAdjustment, (Db db, List<StoreAdjustmentViewModel> request) =>
                new ServiceResponse<List<StoreViewModel>>
                {
                    Data = request.Select(a => AdjustmentsApi.Save(db, a)).Select(saved =>
                    {
                        var store = db.WithBrand(db.Stores.First(s => s.StoreId == saved.StoreId));
                        store.NetSales = saved.TotalNetSales;
                        store.Adjustment = AdjustmentsApi.Full(db, saved);
                        return store;
                    }).ToList()
                });

            // Both exports hold every store of the brand: the download carries no user.
            app.MapGet(SalesEndPoints.ExportBrandToExcel, (Db db, string brandcode, int year, int period, int week) =>
            {
                var days = Db.WeekDays(year, period, week);
                return Excel.Workbook($"BrandSales_{brandcode}_{year}-{period}-{week}.xlsx", "Brand sales",
                    ["Store Number", "Store Code", "Store Name", "Sale Date", "Net Sales", "Total Checks"],
                    BrandStores(db, brandcode).SelectMany(s => db.Sales.Where(d => d.StoreId == s.StoreId && days.Contains(d.SaleDate.Date)).OrderBy(d => d.SaleDate)
                        .Select(d => new XLCellValue[] { s.StoreNumber, s.StoreCode, s.StoreName, d.SaleDate.Date, d.NetSales, d.TotalChecks })));
            });

            app.MapGet(SalesEndPoints.ExportBrandSummarizedToExcel, (Db db, string brandcode, int year, int period, int week) =>
                Excel.Workbook($"BrandSalesSummarized_{brandcode}_{year}-{period}-{week}.xlsx", "Brand sales by store",
                    ["Store Number", "Store Code", "Store Name", "Billing Frequency", "Country", "Total Net Sales", "Adj. by Diff", "Adj. by Total", "Final Total"],
                    BrandStores(db, brandcode).Select(s =>
                    {
                        var net = WeekNetSales(db, s.StoreId, year, period, week);
                        var active = db.Adjustments.FirstOrDefault(a => a.IsActive && a.StoreId == s.StoreId && a.FiscalYear == year && a.FiscalPeriod == period && a.FiscalWeek == week);
                        return new XLCellValue[] { s.StoreNumber, s.StoreCode, s.StoreName, s.BillingFrequency?.billing_frequency_name, s.Country, net, active?.AdjustmentAmount, active?.TotalAdjustment, active?.TotalAdjustment ?? net };
                    })));
        }

        private static bool SameCode(BrandViewModel brand, string code) => string.Equals(brand.BrandCode, code, StringComparison.OrdinalIgnoreCase);

        private static List<StoreViewModel> BrandStores(Db db, string brandCode)
        {
            var brand = db.Brands.FirstOrDefault(b => SameCode(b, brandCode));
            return db.Stores.Where(s => s.BrandId == brand?.BrandId).OrderBy(s => s.StoreNumber).ToList();
        }

        private static decimal? WeekNetSales(Db db, int store, int year, int period, int week)
        {
            var days = Db.WeekDays(year, period, week);
            return db.Sales.Where(s => s.StoreId == store && days.Contains(s.SaleDate.Date)).Sum(s => s.NetSales ?? 0);
        }
    }
}
