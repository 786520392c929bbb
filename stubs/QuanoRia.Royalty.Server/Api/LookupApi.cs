// Stand-in back end: store and fiscal calendar look-ups, store access by user, adjustments of a
// store-week and the brand's users-by-store export, answered from the in-memory Db.
using ClosedXML.Excel;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Server.Api
{
    public static class LookupApi
    {
        public static void Map(WebApplication app)
        {
            app.MapPost(FranchisesEndPoints.GetStore, (Db db, GetStoreRequest request) =>
                Found(db, db.Stores.FirstOrDefault(s => s.StoreId == request.Store), $"The store {request.Store} was not found."));

            app.MapPost(FranchisesEndPoints.GetStoreByCode, (Db db, GetStoreByCodeRequest request) =>
            {
                var brand = db.Brands.FirstOrDefault(b => string.Equals(b.BrandCode, request.BrandCode, StringComparison.OrdinalIgnoreCase));
                return Found(db, db.Stores.FirstOrDefault(s => s.BrandId == brand?.BrandId && s.StoreNumber == request.StoreNumber),
                    $"The store {request.BrandCode}/{request.StoreNumber} was not found.");
            });

            app.MapGet(FranchisesEndPoints.GetFiscalPeriodByYear, (Db db) =>
                new ServiceResponse<List<VwFiscalPeriodViewModel>> { Data = db.OfferedWeeks(Db.Today.Year, []) });

            app.MapPost(FranchisesEndPoints.GetFiscalCalendarByPeriodWeek, (GetFiscalCalendarByPeriodWeekRequest request) =>
            {
                var week = Db.FiscalWeek(request.Year, request.Period, request.Week);
                if (week == null)
                    return new ServiceResponse<List<VwFiscalCalendarViewModel>> { Success = false, Message = $"FY{request.Year} P{request.Period} W{request.Week} is not a fiscal week." };
                return new ServiceResponse<List<VwFiscalCalendarViewModel>>
                {
                    Data = Db.WeekDays(week).Select(d => new VwFiscalCalendarViewModel { calendar_date = d, year_code = week.year_code, period_number = week.period_number, week_period_number = week.week_period_number }).ToList()
                };
            });

            app.MapPost(FranchisesEndPoints.UpdateStorePermission, (Db db, StorePermissionRequest request) =>
            {
                db.UserStores.RemoveAll(a => a.User == request.User && a.Store == request.Store);
                if (request.Access)
                    db.UserStores.Add(new UserStore { User = request.User, Store = request.Store });
                return new ServiceResponse<bool> { Data = true };
            });

            app.MapPost(FranchisesEndPoints.GetUsersByStoreBrand, (Db db, GetUsersByStoreBrandRequest request) =>
                new ServiceResponse<List<UserViewModel>> { Data = UsersOf(db, db.Stores.Where(s => (request.Store == null || s.StoreId == request.Store) && (request.Brand == null || s.BrandId == request.Brand))) });

            app.MapPost(FranchisesEndPoints.ProcessUsersByStorePermissions, (Db db, StoreUsersAccessViewModel request) =>
            {
                foreach (var user in request.Users.Distinct().Where(u => !db.MayUse(u, request.Store)))
                    db.UserStores.Add(new UserStore { User = user, Store = request.Store });
                return new ServiceResponse<bool> { Data = true };
            });

            app.MapPost(FranchisesEndPoints.GetAdjustments, (Db db, GetStoreAdjustmentsRequest request) =>
                new ServiceResponse<List<StoreAdjustmentViewModel>> { Data = WeekAdjustments(db, request.store, request.year, request.period, request.week).OrderByDescending(a => a.DateCreated).Select(a => AdjustmentsApi.Full(db, a)).ToList() });

            app.MapPost(FranchisesEndPoints.GetActiveAdjustments, (Db db, GetActiveStoreAdjustmentsRequest request) =>
            {
                var active = WeekAdjustments(db, request.store, request.year, request.period, request.week).FirstOrDefault(a => a.IsActive);
                return new ServiceResponse<StoreAdjustmentViewModel> { Data = active == null ? null : AdjustmentsApi.Full(db, active) };
            });

            app.MapGet(FranchisesEndPoints.ExportUsersStoreExcel, (Db db, string brandCode) =>
            {
                var brand = db.Brands.FirstOrDefault(b => string.Equals(b.BrandCode, brandCode, StringComparison.OrdinalIgnoreCase));
                if (brand == null)
                    return Results.NotFound($"The brand '{brandCode}' was not found.");
                return Excel.Workbook($"UsersStore_{brand.BrandCode}.xlsx", "Users by store",
                    ["Store Number", "Store Code", "Store Name", "User Name", "First Name", "Last Name", "Email"],
                    db.Stores.Where(s => s.BrandId == brand.BrandId).OrderBy(s => s.StoreNumber)
                        .SelectMany(store => UsersOf(db, [store]) is { Count: > 0 } users ? users.Select(user => (Store: store, User: user)) : [(Store: store, User: (UserViewModel)null)])
                        .Select(r => new XLCellValue[] { r.Store.StoreNumber, r.Store.StoreCode, r.Store.StoreName, r.User?.Username, r.User?.FirstName, r.User?.LastName, r.User?.Email }));
            });
        }

        private static ServiceResponse<StoreViewModel> Found(Db db, StoreViewModel store, string message) =>
            store == null ? new() { Success = false, Message = message } : new() { Data = db.WithBrand(store) };

        /// <summary>
        /// The users with access to any of the stores, by user name.
        /// </summary>
        private static List<UserViewModel> UsersOf(Db db, IEnumerable<StoreViewModel> stores)
        {
            var ids = stores.Select(s => s.StoreId).ToList();
            return db.Users.Where(u => db.UserStores.Any(a => a.User == u.UserId && ids.Contains(a.Store)))
                .OrderBy(u => u.Username).Select(u => Db.Clone<UserViewModel>(u)).ToList();
        }

        private static IEnumerable<StoreAdjustmentViewModel> WeekAdjustments(Db db, int store, int year, int period, int week) =>
            db.Adjustments.Where(a => a.StoreId == store && a.FiscalYear == year && a.FiscalPeriod == period && a.FiscalWeek == week);
    }
}
