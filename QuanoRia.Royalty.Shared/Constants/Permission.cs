namespace QuanoRia.Royalty.Shared.Constants.Permission
{
    /// <summary>
    /// Claim types and values the API puts in the user's token.
    /// </summary>
    public static class Permissions
    {
        public const string ClaimType = "Permission";
        public const string AdminPages = "AdminPages";
        public const string LocalPermissions = "LocalPermissions";
        public const string StoreDetailPages = "Permissions.StoreDetail.View";
        public const string StoreDetailReadOnly = "Permissions.StoreDetail.ReadOnly";
        public const string AdjustmentsApproval = "Permissions.Adjustments.Approval";
    }

    public class FileTypeAllowed
    {
        public string FileExtension { get; set; }

        /// <summary>
        /// Extensions in lower case without the dot: images and PDF.
        /// </summary>
        public static readonly List<FileTypeAllowed> AllowedTypes = new[] { "pdf", "jpg", "jpeg", "png", "gif", "bmp" }
            .Select(s => new FileTypeAllowed { FileExtension = s }).ToList();
    }
}

namespace QuanoRia.Royalty.Shared.Constants.Auth
{
    public class UserAdminPagesPermissions
    {
        public string Name { get; set; }
        public int Value { get; set; }

        /// <summary>
        /// Levels of access to the admin pages; 0 means none.
        /// </summary>
        public static readonly List<UserAdminPagesPermissions> Permissions = new()
        {
            new UserAdminPagesPermissions { Name = "No Access", Value = 0 },
            new UserAdminPagesPermissions { Name = "Admin", Value = 1 }
        };
    }
}
