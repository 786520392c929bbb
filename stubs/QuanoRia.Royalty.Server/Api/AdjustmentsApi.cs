// Stand-in back end: store adjustments, answered from the in-memory Db.
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;

namespace QuanoRia.Royalty.Server.Api
{
    public static class AdjustmentsApi
    {
        public static void Map(WebApplication app)
        {
            app.MapPost(FranchisesEndPoints.GetStoresAdjustments, (Db db, GetStoresAdjustmentsRequest request) =>
                new ServiceResponse<List<StoreAdjustmentViewModel>>
                {
                    Data = db.Adjustments.Where(a => (request.status == null || a.IsApproved == request.status)
                            && (request.active == null || a.IsActive == (request.active == 1))
                            && (request.store == null || a.StoreId == request.store)
                            && (request.year == null || a.FiscalYear == request.year)
                            && (request.period == null || a.FiscalPeriod == request.period)
                            && (request.week == null || a.FiscalWeek == request.week))
                        .OrderByDescending(a => a.DateCreated).Select(a => Full(db, a)).ToList()
                });

            app.MapPost(FranchisesEndPoints.SaveAdjustment, (Db db, StoreAdjustmentViewModel adjustment) =>
                new ServiceResponse<StoreAdjustmentViewModel> { Data = Full(db, Save(db, adjustment)) });

            // The support document is kept as a billing file of the week and linked to the week's
            // active adjustment.
            app.MapPost(FranchisesEndPoints.UploadAdjustFile + "/{store}/{year}/{period}/{week}", async (Db db, HttpRequest http, int store, int year, int period, int week) =>
            {
                var adjustment = db.Adjustments.FirstOrDefault(a => a.IsActive && a.StoreId == store && a.FiscalYear == year && a.FiscalPeriod == period && a.FiscalWeek == week);
                var file = (await http.ReadFormAsync()).Files.FirstOrDefault();
                if (adjustment == null || file == null)
                    return new ServiceResponse<StoreAdjustmentViewModel> { Success = false, Message = "There is no active adjustment or file for this week." };
                adjustment.BillingPeriodFileId = (await FilesApi.Store(db, file, store, year, period, week)).BillingPeriodFileId;
                return new ServiceResponse<StoreAdjustmentViewModel> { Data = Full(db, adjustment) };
            });
        }

        /// <summary>
        /// Saves a new adjustment as its store-week's only active one, or updates an existing one
        /// (approval, denial or new amounts). Returns the stored adjustment.
        /// </summary>
        public static StoreAdjustmentViewModel Save(Db db, StoreAdjustmentViewModel adjustment)
        {
            var stored = db.Adjustments.FirstOrDefault(a => a.AdjustmentId == adjustment.AdjustmentId && adjustment.AdjustmentId > 0);
            if (stored == null)
            {
                foreach (var old in db.Adjustments.Where(a => a.StoreId == adjustment.StoreId && a.FiscalYear == adjustment.FiscalYear && a.FiscalPeriod == adjustment.FiscalPeriod && a.FiscalWeek == adjustment.FiscalWeek))
                    old.IsActive = false;
                stored = Db.Clone(adjustment);
                stored.AdjustmentId = db.NextId(db.Adjustments, a => a.AdjustmentId);
                stored.IsActive = true;
                stored.IsApproved = 0;
                stored.ApprovedDeniedDate = null;
                stored.DeniedComment = null;
                stored.DateCreated = DateTime.Now;
                stored.Store = null;
                stored.BillingFile = null;
                db.Adjustments.Add(stored);
                return stored;
            }
            stored.AdjustmentAmount = adjustment.AdjustmentAmount;
            stored.TotalAdjustment = adjustment.TotalAdjustment;
            stored.Commentary = adjustment.Commentary;
            stored.IsApproved = adjustment.IsApproved;
            stored.DeniedComment = adjustment.DeniedComment;
            stored.ApprovedDeniedDate = adjustment.IsApproved != 0 ? adjustment.ApprovedDeniedDate ?? DateTime.Now : null;
            stored.LastModifiedBy = adjustment.LastModifiedBy;
            stored.LastModifiedOn = DateTime.Now;
            return stored;
        }

        /// <summary>
        /// A copy of the adjustment with its store and support file.
        /// </summary>
        public static StoreAdjustmentViewModel Full(Db db, StoreAdjustmentViewModel adjustment)
        {
            var copy = Db.Clone(adjustment);
            copy.Store = db.WithBrand(db.Stores.First(s => s.StoreId == adjustment.StoreId));
            copy.BillingFile = db.Files.FirstOrDefault(f => f.BillingPeriodFileId == adjustment.BillingPeriodFileId);
            return copy;
        }
    }
}
