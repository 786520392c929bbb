/*
 * Data shapes for brands, stores, fiscal weeks and days, daily unit sales, billing files,
 * comments, store adjustments, user access, zero-sales reasons and users, with no behavior beyond
 * two computed store properties. A BrandViewModel holds its StoreViewModel list, and each store
 * can point back to its brand. A store also holds its adjustment, and an adjustment points back to
 * its store and optionally to a billing file. The sidebar deserializes brand lists from local
 * storage JSON, so these property names are also the stored JSON names.
 */
namespace QuanoRia.Royalty.Shared.ViewModels.Franchises
{
    public class BrandViewModel
    {
        public int BrandId { get; set; }
        public string BrandCode { get; set; }
        public string BrandName { get; set; }
        /// <summary>
        /// Starts as an empty list, so a brand built in code never has null Stores. JSON can still
        /// set it to null, which sends the sidebar search into its catch branch and empties the
        /// tree.
        /// </summary>
        public List<StoreViewModel> Stores { get; set; } = new();
        /// <summary>
        /// Tree state: the brand node is shown open.
        /// </summary>
        public bool Expanded { get; set; }
        /// <summary>
        /// The user has every store of this brand.
        /// </summary>
        public bool AllStoresAssign { get; set; }
    }

    public class BillingFrequencyViewModel
    {
        /// <summary>
        /// The snake_case names are the JSON names as written, so renaming a property changes what
        /// is serialized.
        /// </summary>
        public int billing_frequency_id { get; set; }
        public string billing_frequency_name { get; set; }
    }

    public class StoreViewModel
    {
        public int StoreId { get; set; }
        public int BrandId { get; set; }
        /// <summary>
        /// This back-reference and Brand.Stores form a cycle. System.Text.Json throws by default
        /// when serializing a cycle, so lists cached as JSON must leave Brand null.
        /// </summary>
        public BrandViewModel Brand { get; set; }
        /// <summary>
        /// Together with StoreName, this builds the sidebar search label, for example 105 and
        /// "Downtown" give "105 - Downtown".
        /// </summary>
        public int StoreNumber { get; set; }
        public string StoreCode { get; set; }
        public string StoreName { get; set; }
        public string Country { get; set; }
        public bool IsInternational { get; set; }
        /// <summary>
        /// Percentages, e.g. 6 for 6%.
        /// </summary>
        public decimal? RoyaltyRate { get; set; }
        public decimal? AdvertisementRate { get; set; }
        public decimal? AdvertisementRateIntl { get; set; }
        public decimal? ExchangeRate { get; set; }
        /// <summary>
        /// Starts as an empty object, so a new store never has a null BillingFrequency.
        /// </summary>
        public BillingFrequencyViewModel BillingFrequency { get; set; } = new();
        public DateTime? OpenDate { get; set; }
        public DateTime? CloseDate { get; set; }
        public string Location_Status { get; set; }
        public string Account_Name { get; set; }
        public string Notice_Party_Name { get; set; }
        /// <summary>
        /// Total net sales of one fiscal week, with that week's adjustment (brand page).
        /// </summary>
        public decimal? NetSales { get; set; }
        /// <summary>
        /// Starts as an empty adjustment, so AdjustAmount and AdjustTotal read null amounts instead
        /// of failing. Their ?. still covers an Adjustment that is later set to null.
        /// </summary>
        public StoreAdjustmentViewModel Adjustment { get; set; } = new();
        /// <summary>
        /// The adjustment's amount and total, by the names the brand page's grid sorts and filters on.
        /// </summary>
        public decimal? AdjustAmount => Adjustment?.AdjustmentAmount;
        public decimal? AdjustTotal => Adjustment?.TotalAdjustment;
    }

    /// <summary>
    /// One fiscal week. PeriodId is "year-period-week".
    /// </summary>
    public class VwFiscalPeriodViewModel
    {
        public string PeriodId { get; set; }
        public string PeriodName { get; set; }
        public int year_code { get; set; }
        public int period_number { get; set; }
        public int week_period_number { get; set; }
        public DateTime week_start_date { get; set; }
        public DateTime week_end_date { get; set; }
        public bool Closed { get; set; }
        /// <summary>
        /// Days of the week with sales saved, and days still missing them.
        /// </summary>
        public int WeekRows { get; set; }
        public int SalesPending { get; set; }
    }

    public class UnitSalesViewModel
    {
        public int StoreId { get; set; }
        public DateTime SaleDate { get; set; }
        /// <summary>
        /// ValidateEmptyDecimal treats null and 0 alike here and in TotalChecks. For example,
        /// NetSales 1250.00 with TotalChecks 0 marks the day incomplete.
        /// </summary>
        public decimal? NetSales { get; set; }
        public decimal? GrossSales { get; set; }
        public decimal? Promo { get; set; }
        public decimal? Void { get; set; }
        public decimal? Discounts { get; set; }
        public decimal? Tax { get; set; }
        public int? TotalChecks { get; set; }
        /// <summary>
        /// The day can no longer change.
        /// </summary>
        public bool Closed { get; set; }
        /// <summary>
        /// Zero-sales reason id; 0 for none.
        /// </summary>
        public int Reason { get; set; }
        /// <summary>
        /// Defaults to an empty string rather than null, unlike ReasonComment and ReasonBy.
        /// </summary>
        public string ReasonCode { get; set; } = "";
        public string ReasonComment { get; set; }
        public string ReasonBy { get; set; }
        public int UserId { get; set; }
    }

    public class BillingFileViewModel
    {
        public int BillingPeriodFileId { get; set; }
        public int StoreId { get; set; }
        public int FiscalYear { get; set; }
        public int FiscalPeriod { get; set; }
        public int FiscalWeek { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
    }

    public class CommentsBillingPeriodViewModel
    {
        public int StoreId { get; set; }
        public int FiscalYear { get; set; }
        public int FiscalPeriod { get; set; }
        public int FiscalWeek { get; set; }
        public string Commentary { get; set; }
        public bool IsActive { get; set; }
        public int CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public int LastModifiedBy { get; set; }
        public DateTime LastModifiedOn { get; set; }
    }

    public class StoreAdjustmentViewModel
    {
        public int AdjustmentId { get; set; }
        public int StoreId { get; set; }
        /// <summary>
        /// Back-reference to the store. StoreViewModel.Adjustment points the other way, so the same
        /// cycle rule applies when serializing.
        /// </summary>
        public StoreViewModel Store { get; set; }
        public int FiscalYear { get; set; }
        public int FiscalPeriod { get; set; }
        public int FiscalWeek { get; set; }
        /// <summary>
        /// Unlike the two amounts below it, this is not nullable, so a missing total reads as 0.
        /// </summary>
        public decimal TotalNetSales { get; set; }
        public decimal? AdjustmentAmount { get; set; }
        public decimal? TotalAdjustment { get; set; }
        public string Commentary { get; set; }
        /// <summary>
        /// 0 pending, 1 approved, -1 denied.
        /// </summary>
        public int IsApproved { get; set; }
        public DateTime? ApprovedDeniedDate { get; set; }
        public string DeniedComment { get; set; }
        public bool IsActive { get; set; }
        /// <summary>
        /// Null when no billing file is attached. BillingFile carries that file's details when it
        /// is loaded.
        /// </summary>
        public int? BillingPeriodFileId { get; set; }
        public BillingFileViewModel BillingFile { get; set; }
        public int CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
        public int LastModifiedBy { get; set; }
        public DateTime? LastModifiedOn { get; set; }
        /// <summary>
        /// Brand dialog state: which of the two amount fields is locked.
        /// </summary>
        public bool DisableAmount { get; set; }
        public bool DisableTotal { get; set; }
    }

    /// <summary>
    /// Stores given to a user: Brand 0 every store, a brand with no Stores every store of it.
    /// </summary>
    public class UserStoreAccessViewModel
    {
        public int User { get; set; }
        public int? Brand { get; set; }
        /// <summary>
        /// Starts as an empty list, which by the class rule above grants every store of Brand
        /// rather than none.
        /// </summary>
        public List<int> Stores { get; set; } = new();
        public int Auditory { get; set; }
    }

    public class StoreUsersAccessViewModel
    {
        public int Store { get; set; }
        /// <summary>
        /// The reverse of UserStoreAccessViewModel: one store with the ids of its users.
        /// </summary>
        public List<int> Users { get; set; } = new();
    }
}

namespace QuanoRia.Royalty.Shared.ViewModels
{
    /// <summary>
    /// One day of a fiscal week.
    /// </summary>
    public class VwFiscalCalendarViewModel
    {
        public DateTime calendar_date { get; set; }
        /// <summary>
        /// These three fields share names and meaning with VwFiscalPeriodViewModel, so a day can be
        /// matched to its fiscal week by year, period and week.
        /// </summary>
        public int year_code { get; set; }
        public int period_number { get; set; }
        public int week_period_number { get; set; }
    }
}

namespace QuanoRia.Royalty.Shared.ViewModels.Sales
{
    public class ReasonSalesViewModel
    {
        public int ReasonSalesId { get; set; }
        public int ReasonSalesCategoryId { get; set; }
        public string Name { get; set; }
        public bool CommentRequired { get; set; }
    }
}

namespace QuanoRia.Royalty.Shared.ViewModels.Security
{
    public class UserViewModel
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int? AllowAdminPages { get; set; }
        public bool LocalPermissions { get; set; }
        public int CreatedBy { get; set; }
    }
}
