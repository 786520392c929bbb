/*
 * Request bodies that the franchise and sales services send, each a plain settable object.
 * Property casing is mixed as it stands (PascalCase in some classes, lowercase in others), so
 * renaming a property can change what the server receives.
 */
namespace QuanoRia.Royalty.Shared.Requests.Franchises
{
    public class GetBrandsByUserRequest
    {
        public int User { get; set; }
    }

    public class GetStoreRequest
    {
        public int Store { get; set; }
    }

    public class GetStoreByCodeRequest
    {
        /// <summary>
        /// Has no initializer, so it stays null until it is set; the other string properties here
        /// work the same way.
        /// </summary>
        public string BrandCode { get; set; }
        public int StoreNumber { get; set; }
        /// <summary>
        /// The same request type serves both the GetStoreByCode and GetStoreByUserCode routes.
        /// </summary>
        public int User { get; set; }
    }

    public class GetBrandByCodeRequest
    {
        public string BrandCode { get; set; }
        public int User { get; set; }
    }

    public class GetFiscalCalendarByPeriodWeekRequest
    {
        public int Year { get; set; }
        public int Period { get; set; }
        public int Week { get; set; }
    }

    public class GetFiscalPeriodStoreByYearRequest
    {
        public int Store { get; set; }
        public int Year { get; set; }
    }

    public class GetFiscalPeriodBrandByYearRequest
    {
        public string BrandCode { get; set; }
        public int Year { get; set; }
    }

    /// <summary>
    /// Grants (Access true) or removes one user's access to one store.
    /// </summary>
    public class StorePermissionRequest
    {
        public int User { get; set; }
        public int Store { get; set; }
        public bool Access { get; set; }
    }

    /// <summary>
    /// Store, year, period and week together pick one billing week; the same four fields recur in
    /// the comment, adjustment and sales requests below.
    /// </summary>
    public class BillingFileRequest
    {
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    public class DeleteBillingFileRequest
    {
        /// <summary>
        /// billingFile picks the file to delete; the other four fields repeat the week the file
        /// belongs to.
        /// </summary>
        public int billingFile { get; set; }
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    public class CommentsBillingRequest
    {
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    public class RemoveUserStoreRequest
    {
        public int User { get; set; }
        public int Store { get; set; }
    }

    /// <summary>
    /// Users with access to Store, or to any store of Brand.
    /// </summary>
    public class GetUsersByStoreBrandRequest
    {
        /// <summary>
        /// Both are nullable, so a caller sets only the one it filters by.
        /// </summary>
        public int? Store { get; set; }
        public int? Brand { get; set; }
    }

    public class GetStoreAdjustmentsRequest
    {
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    /// <summary>
    /// Has the same fields as GetStoreAdjustmentsRequest but is a separate type, and its route
    /// answers with one adjustment rather than a list.
    /// </summary>
    public class GetActiveStoreAdjustmentsRequest
    {
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    /// <summary>
    /// Filters of adjustments; a null filter means any.
    /// </summary>
    public class GetStoresAdjustmentsRequest
    {
        public int? status { get; set; }
        public int? active { get; set; }
        public int? store { get; set; }
        public int? year { get; set; }
        public int? period { get; set; }
        public int? week { get; set; }
    }

    public class GetBrandStoresSalesRequest
    {
        /// <summary>
        /// brand is a numeric id here, while the brand sales requests below carry the brand code as
        /// a string.
        /// </summary>
        public int brand { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
        public int user { get; set; }
    }

    public class GetSalesByFiscalPeriodRequest
    {
        public int store { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }

    public class GetSalesBrandByFiscalPeriodRequest
    {
        /// <summary>
        /// SaleServices URL-escapes brandcode before putting it into an export query string, and
        /// sends null as empty.
        /// </summary>
        public string brandcode { get; set; }
        public int year { get; set; }
        public int period { get; set; }
        public int week { get; set; }
    }
}
