namespace CheckServer;

// The update feed (UrlAppCast) and version ping (UrlCheckUpdate) of the AutoUpdater.
internal static class UpdateFeed { public static void Map(WebApplication app) { } }
