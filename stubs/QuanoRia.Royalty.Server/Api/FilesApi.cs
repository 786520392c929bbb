// Stand-in back end: part of the API the client calls, answered from the in-memory Db.
using Microsoft.AspNetCore.StaticFiles;
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;

namespace QuanoRia.Royalty.Server.Api
{
    public static class FilesApi
    {
        public static void Map(WebApplication app)
        {
            // RadzenUpload posts multipart form data; every file in it is kept for the store-week.
            app.MapPost(FranchisesEndPoints.UploadBillingFile + "/{store}/{year}/{period}/{week}/{user}", async (Db db, HttpRequest http, int store, int year, int period, int week, int user) =>
            {
                var form = await http.ReadFormAsync();
                BillingFileViewModel saved = null;
                foreach (var file in form.Files)
                    saved = await Store(db, file, store, year, period, week);
                return new ServiceResponse<BillingFileViewModel> { Success = saved != null, Message = saved == null ? "No file was received." : "", Data = saved };
            });

            app.MapPost(FranchisesEndPoints.GetBillingFiles, (Db db, BillingFileRequest request) =>
                new ServiceResponse<List<BillingFileViewModel>>
                {
                    Data = db.Files.Where(f => f.StoreId == request.store && f.FiscalYear == request.year && f.FiscalPeriod == request.period && f.FiscalWeek == request.week)
                        .OrderBy(f => f.BillingPeriodFileId).Cast<BillingFileViewModel>().ToList()
                });

            app.MapPost(FranchisesEndPoints.DeleteBillingFile, (Db db, DeleteBillingFileRequest request) =>
            {
                var removed = db.Files.RemoveAll(f => f.BillingPeriodFileId == request.billingFile && f.StoreId == request.store) > 0;
                // An adjustment that named the deleted file as its support document no longer has one.
                foreach (var adjustment in db.Adjustments.Where(a => removed && a.BillingPeriodFileId == request.billingFile))
                    adjustment.BillingPeriodFileId = null;
                return new ServiceResponse<bool> { Success = removed, Message = removed ? "" : "The file was not found.", Data = removed };
            });

            // Served inline with its type, so the browser's new tab shows a PDF or an image.
            app.MapGet(FranchisesEndPoints.DownloadFile + "/{id}", (Db db, HttpResponse response, int id) =>
            {
                var file = db.Files.FirstOrDefault(f => f.BillingPeriodFileId == id);
                if (file == null)
                    return Results.NotFound();
                if (!new FileExtensionContentTypeProvider().TryGetContentType(file.FileName, out var contentType))
                    contentType = "application/octet-stream";
                response.Headers.ContentDisposition = new System.Net.Mime.ContentDisposition { Inline = true, FileName = file.FileName }.ToString();
                return Results.File(file.Content, contentType);
            });

            app.MapPost(FranchisesEndPoints.GetComments, (Db db, CommentsBillingRequest request) =>
                new ServiceResponse<List<CommentsBillingPeriodViewModel>>
                {
                    Data = db.Comments.Where(c => c.StoreId == request.store && c.FiscalYear == request.year && c.FiscalPeriod == request.period && c.FiscalWeek == request.week).ToList()
                });

            // One comment per store and week: saving again updates it.
            app.MapPost(FranchisesEndPoints.SaveComment, (Db db, CommentsBillingPeriodViewModel comment) =>
            {
                var stored = db.Comments.FirstOrDefault(c => c.StoreId == comment.StoreId && c.FiscalYear == comment.FiscalYear && c.FiscalPeriod == comment.FiscalPeriod && c.FiscalWeek == comment.FiscalWeek);
                if (stored == null)
                    db.Comments.Add(stored = comment);
                else
                {
                    stored.Commentary = comment.Commentary;
                    stored.LastModifiedBy = comment.LastModifiedBy;
                    stored.LastModifiedOn = DateTime.Now;
                }
                return new ServiceResponse<CommentsBillingPeriodViewModel> { Data = stored };
            });
        }

        /// <summary>
        /// Keeps the uploaded file's bytes as a billing file of the store-week.
        /// </summary>
        public static async Task<StoredFile> Store(Db db, IFormFile file, int store, int year, int period, int week)
        {
            using var content = new MemoryStream();
            await file.CopyToAsync(content);
            var stored = new StoredFile
            {
                BillingPeriodFileId = db.NextId(db.Files, f => f.BillingPeriodFileId),
                StoreId = store,
                FiscalYear = year,
                FiscalPeriod = period,
                FiscalWeek = week,
                FileName = Path.GetFileName(file.FileName),
                FileSize = file.Length,
                Content = content.ToArray()
            };
            db.Files.Add(stored);
            return stored;
        }
    }
}
