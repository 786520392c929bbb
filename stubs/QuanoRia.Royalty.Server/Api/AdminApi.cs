// Stand-in back end: part of the API the client calls, answered from the in-memory Db.
using QuanoRia.Royalty.Shared;
using QuanoRia.Royalty.Shared.Constants.Permission;
using QuanoRia.Royalty.Shared.Constants.Routes;
using QuanoRia.Royalty.Shared.Requests.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Franchises;
using QuanoRia.Royalty.Shared.ViewModels.Security;

namespace QuanoRia.Royalty.Server.Api
{
    public static class AdminApi
    {
        public static void Map(WebApplication app)
        {
            app.MapGet(AuthEndPoints.GetUsers, (Db db) =>
                new ServiceResponse<List<UserViewModel>> { Data = db.Users.OrderBy(u => u.Username).Select(AsUser).ToList() });

            // A new user gets the store-page permission, so the stores given to them can be used.
            app.MapPost(AuthEndPoints.RegisterUser, (Db db, UserViewModel request) =>
            {
                if (db.Users.Any(u => string.Equals(u.Username, request.Username, StringComparison.OrdinalIgnoreCase)))
                    return new ServiceResponse<UserViewModel> { Success = false, Message = $"The user name '{request.Username}' already exists." };
                var user = new StubUser
                {
                    UserId = db.NextId(db.Users, u => u.UserId), Username = request.Username, FirstName = request.FirstName, LastName = request.LastName,
                    Email = request.Email, AllowAdminPages = request.AllowAdminPages, LocalPermissions = request.LocalPermissions, CreatedBy = request.CreatedBy,
                    Permissions = new() { Permissions.StoreDetailPages }
                };
                db.Users.Add(user);
                return new ServiceResponse<UserViewModel> { Data = AsUser(user) };
            });

            app.MapGet(FranchisesEndPoints.GetStores, (Db db) =>
                new ServiceResponse<List<StoreViewModel>> { Data = db.Stores.OrderBy(s => s.BrandId).ThenBy(s => s.StoreNumber).Select(Db.Clone).ToList() });

            app.MapGet(FranchisesEndPoints.GetBrandsStores, (Db db) => new ServiceResponse<List<BrandViewModel>>
            {
                Data = db.Brands.Select(b => new BrandViewModel
                {
                    BrandId = b.BrandId, BrandCode = b.BrandCode, BrandName = b.BrandName,
                    Stores = db.Stores.Where(s => s.BrandId == b.BrandId).OrderBy(s => s.StoreNumber).Select(Db.Clone).ToList()
                }).ToList()
            });

            app.MapPost(FranchisesEndPoints.ProcessStoresPermissions, (Db db, UserStoreAccessViewModel request) =>
            {
                // Brand 0: every store; a brand without picked stores: all of its stores; else the picked ones.
                var stores = request.Brand == 0 ? db.Stores.Select(s => s.StoreId)
                    : request.Stores.Count == 0 ? db.Stores.Where(s => s.BrandId == request.Brand).Select(s => s.StoreId)
                    : request.Stores;
                foreach (var store in stores.Where(s => !db.MayUse(request.User, s)).ToList())
                    db.UserStores.Add(new UserStore { User = request.User, Store = store, Auditory = request.Auditory });
                return new ServiceResponse<bool> { Data = true };
            });

            app.MapPost(FranchisesEndPoints.DeleteStoreUser, (Db db, RemoveUserStoreRequest request) =>
                db.UserStores.RemoveAll(a => a.User == request.User && a.Store == request.Store) > 0
                    ? new ServiceResponse<bool> { Data = true }
                    : new ServiceResponse<bool> { Success = false, Message = "This store is not assigned to the user." });
        }

        private static UserViewModel AsUser(StubUser user) => new()
        {
            UserId = user.UserId, Username = user.Username, FirstName = user.FirstName, LastName = user.LastName, Email = user.Email,
            AllowAdminPages = user.AllowAdminPages, LocalPermissions = user.LocalPermissions, CreatedBy = user.CreatedBy
        };
    }
}
