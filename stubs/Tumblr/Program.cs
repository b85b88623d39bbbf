// Stand-in for the tumblr v2 API: serves photo blogs from a folder, <folder>/<blog>/<post>/<photo>_<width>.<ext>,
// each subfolder one photo post, each file one stored size of one photo, and the image files themselves.
// Start: dotnet run --project stubs/Tumblr -- <folder> [url], by default http://127.0.0.1:5000.
using Microsoft.AspNetCore.StaticFiles;

TumblrServer.Create(args[0], args.Length > 1 ? args[1] : "http://127.0.0.1:5000").Run();

public static class TumblrServer
{
    public static WebApplication Create(string folder, string url)
    {
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();

        // Built from the folder at each request; the urls lead back to this server under the host that was asked.
        app.MapGet("/v2/blog/{blog}/posts", (string blog, HttpRequest request) =>
        {
            var blogFolder = Path.Combine(folder, blog);
            if (!Directory.Exists(blogFolder))
                return Results.Json(new { meta = new { status = 404, msg = "Not Found" }, response = Array.Empty<object>() }, statusCode: 404);
            // All posts come in one response and query parameters are ignored, while tumblr needs
            // an api_key and pages posts, 20 by default.
            var posts = Directory.GetDirectories(blogFolder).Order().Select(post => new
            {
                type = "photo",
                photos = Directory.GetFiles(post).Order().Select(Path.GetFileName).GroupBy(file => file[..file.LastIndexOf('_')]).Select(photo => new
                {
                    alt_sizes = photo.Select(file => new
                    {
                        width = int.Parse(Path.GetFileNameWithoutExtension(file).Split('_')[^1]),
                        url = $"http://{request.Host}/{blog}/{Path.GetFileName(post)}/{file}"
                    }).OrderByDescending(size => size.width)
                })
            });
            return Results.Json(new { meta = new { status = 200, msg = "OK" }, response = new { posts } });
        });

        app.MapGet("/{blog}/{post}/{file}", (string blog, string post, string file) =>
        {
            var path = Path.GetFullPath(Path.Combine(folder, blog, post, file));
            new FileExtensionContentTypeProvider().TryGetContentType(file, out var type);
            return File.Exists(path) ? Results.File(path, type) : Results.NotFound();
        });

        return app;
    }
}
