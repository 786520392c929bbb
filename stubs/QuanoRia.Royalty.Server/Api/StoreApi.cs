// Stand-in back end: the store page's calls (store, billing periods, daily sales, reasons, sales
// export), answered from the in-memory Db.
using ClosedXML.Excel;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Sales;

namespace QuanoRia.Royalty.Server.Api
{
    public static class StoreApi
    {
        public static void Map(WebApplication app)
        {
            app.MapPost(FranchisesEndPoints.GetStoreByUserCode, (Db db, GetStoreByCodeRequest request) =>
            {
                var brand = db.Brands.FirstOrDefault(b => string.Equals(b.BrandCode, request.BrandCode, StringComparison.OrdinalIgnoreCase));
                var store = db.Stores.FirstOrDefault(s => s.BrandId == brand?.BrandId && s.StoreNumber == request.StoreNumber);
                return new ServiceResponse<StoreViewModel> { Data = store != null && db.MayUse(request.User, store.StoreId) ? db.WithBrand(store) : null };
            });

            app.MapPost(FranchisesEndPoints.GetFiscalPeriodStoreByYear, (Db db, GetFiscalPeriodStoreByYearRequest request) =>
                new ServiceResponse<List<VwFiscalPeriodViewModel>> { Data = db.OfferedWeeks(request.Year, new[] { request.Store }) });

            app.MapPost(SalesEndPoints.GetSalesByFiscalPeriod, (Db db, GetSalesByFiscalPeriodRequest request) =>
                new ServiceResponse<List<UnitSalesViewModel>> { Data = WeekSales(db, request.store, request.year, request.period, request.week) });

            app.MapPost(SalesEndPoints.GetSalesHistoryByFiscalPeriod, (Db db, GetSalesByFiscalPeriodRequest request) =>
                new ServiceResponse<List<UnitSalesViewModel>> { Data = WeekSales(db, request.store, request.year, request.period, request.week)
                    .Where(d => db.Sales.Any(s => s.StoreId == request.store && s.SaleDate.Date == d.SaleDate)).ToList() });

            app.MapGet(SalesEndPoints.GetReasonSales, (Db db) => new ServiceResponse<List<ReasonSalesViewModel>> { Data = db.Reasons });

            app.MapPost(SalesEndPoints.ProcessUnitSalesEntry, (Db db, List<UnitSalesViewModel> request) =>
            {
                foreach (var sale in request)
                {
                    db.Sales.RemoveAll(s => s.StoreId == sale.StoreId && s.SaleDate.Date == sale.SaleDate.Date);
                    var row = Db.Clone(sale);
                    row.SaleDate = sale.SaleDate.Date;
                    row.Closed = false;
                    row.ReasonCode = row.Reason > 0 ? db.Reasons.FirstOrDefault(r => r.ReasonSalesId == row.Reason)?.Name ?? "" : "";
                    row.ReasonBy = row.Reason > 0 ? db.Users.Where(u => u.UserId == row.UserId).Select(u => u.FirstName + " " + u.LastName).FirstOrDefault() : null;
                    db.Sales.Add(row);
                }
                return new ServiceResponse<bool> { Data = true, Message = $"{request.Count} daily sales saved." };
            });

            app.MapGet(SalesEndPoints.ExportToExcel, (Db db, int store, int year, int period, int week) =>
            {
                var code = db.Stores.FirstOrDefault(s => s.StoreId == store)?.StoreCode ?? store.ToString();
                return Excel.Workbook($"Sales_{code}_FY{year}_P{period}_W{week}.xlsx", "Sales", ["Store", "Sales Date", "Net Sales", "Check Count", "Reason"],
                    WeekSales(db, store, year, period, week).Select(s => new XLCellValue[] { code, s.SaleDate, s.NetSales, s.TotalChecks, s.ReasonCode }));
            });
        }

        /// <summary>
        /// One row per day of the fiscal week: what was saved for it, or empty amounts.
        /// </summary>
        private static List<UnitSalesViewModel> WeekSales(Db db, int store, int year, int period, int week)
        {
            return Db.WeekDays(year, period, week).Select(day =>
            {
                var saved = db.Sales.FirstOrDefault(s => s.StoreId == store && s.SaleDate.Date == day);
                var row = saved == null ? new UnitSalesViewModel { StoreId = store, SaleDate = day, ReasonCode = "" } : Db.Clone(saved);
                row.Closed = Db.DayClosed(day);
                return row;
            }).ToList();
        }
    }
}
