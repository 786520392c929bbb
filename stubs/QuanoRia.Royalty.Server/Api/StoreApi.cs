// Stand-in back end: part of the API the client calls, answered from the in-memory Db.
namespace QuanoRia.Royalty.Server.Api
{
    public static class StoreApi
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
