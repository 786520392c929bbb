/*
 * Fixed user-facing texts for error and success toasts and for the status labels of adjustments,
 * so every page shows the same wording.
 */
namespace QuanoRia.Royalty.Shared.Constants.Messages
{
    /// <summary>
    /// These are const, so each string is copied into every assembly that uses it at compile time;
    /// changing one means rebuilding those assemblies.
    /// </summary>
    public static class ErrorMessages
    {
        public const string GenericError = "An error occurred while processing your request, please try again.";
        public const string DenyAdjustmentValidationMessage = "You must enter a comment to deny the adjustment.";
        public const string FileSizesExceed = "The files exceed the maximum size allowed of 10 MB.";
        public const string FileTypeNotAllowed = "The file type is not allowed, only images and PDF files can be uploaded.";
    }

    public static class SuccessMessages
    {
        public const string CommentSaved = "Comment saved successfully.";
        public const string FileDeleted = "File deleted successfully.";
    }

    public static class StatusLabels
    {
        public const string AdjustApproved = "Approved";
        public const string AdjustDenied = "Denied";
        public const string AdjustPendingApproval = "Pending Approval";
    }
}
