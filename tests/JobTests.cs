/*
 * Runs each user path of LoveWallpapers end to end: the constructor fills a temporary folder with
 * photo posts, serves it with TumblrServer on a loopback port, sends all WebRequest traffic
 * through that server as a proxy and makes a Handset. Each test then feeds the phone input lines
 * and compares the screens it prints. Dispose stops the server and deletes the folder, so every
 * test starts from the same three photos. Tests that stop the server part way through check the
 * error path.
 */
using System.Net;
using LoveWallpapers;
using Microsoft.AspNetCore.Builder;
using WindowsPhone;
using Xunit;

// Each job through the real App and pages in the phone stand-in, against the tumblr stand-in on loopback.
public class JobTests : IDisposable
{
    /// <summary>
    /// Photo urls come back under the host the request asked for. The app asks the tumblr API host
    /// through the proxy, so the screen shows this prefix followed by post/photo_width.jpg.
    /// </summary>
    const string Blog = "http://api.tumblr.com/wallpaperblog.example/";
    const string MainPage = "== MainPage\nLOVE WALLPAPERS\nwallpapers\n";
    const string MainBar = "appbar: [refresh]\nmenu: about\n";
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly WebApplication tumblr;
    readonly Handset phone;

    public JobTests()
    {
        Photo("1/rose");
        Photo("1/sky");
        Photo("2/moon");
        // Port 0 lets the system pick a free port; after StartAsync, Urls holds the address
        // actually bound, which the proxy needs.
        tumblr = TumblrServer.Create(folder, "http://127.0.0.1:0");
        tumblr.StartAsync().Wait();
        // DefaultWebProxy is process-wide, like Handset.Current; xUnit runs the tests of one class
        // one at a time, so each test talks only to its own server.
        WebRequest.DefaultWebProxy = new WebProxy(tumblr.Urls.First());
        phone = new Handset(Path.Combine(folder, "Pictures"));
    }

    public void Dispose()
    {
        tumblr.DisposeAsync().AsTask().Wait();
        Directory.Delete(folder, true);
    }

    void Photo(string name)
    {
        // Each photo gets a 480 and a 100 file holding its name and width, so Photo("2/moon")
        // writes 2/moon_480.jpg with the text 2/moon480, which the save test reads back.
        foreach (var width in new[] { 480, 100 })
        {
            var file = Path.Combine(folder, "wallpaperblog.example", $"{name}_{width}.jpg");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, name + width);
        }
    }

    /// <summary>
    /// AppendLine writes Environment.NewLine, so dropping \r lets the expected screens use \n on
    /// every platform.
    /// </summary>
    string Start() => phone.Start(typeof(App).Assembly).Replace("\r", "");

    string Do(string line) => phone.Do(line).Replace("\r", "");

    /// <summary>
    /// Each line shows the index, the url of the 100 size and "opened", because Run waits for every
    /// download to finish before it prints the screen.
    /// </summary>
    static string List(params string[] photos) =>
        string.Concat(photos.Select((photo, i) => $"{i}: image {Blog}{photo}_100.jpg (opened)\n"));

    [Fact]
    public async Task StartsOnTheMainPageAndShowsTheErrorWhenTheDownloadFails()
    {
        await tumblr.StopAsync();

        var screen = Start();

        Assert.StartsWith("MessageBox Ошибка загрузки!: ", screen);
        Assert.EndsWith("\n" + MainPage + MainBar, screen);
    }

    [Fact]
    public void AboutOpensTwitterAndMailAndBackReturnsThenCloses()
    {
        Start();

        Assert.Equal("== About\nLOVE WALLPAPERS\nАБОУТ\nsample_dev\n[twitter]\n[e-mail]\n", Do("tap about"));
        Assert.StartsWith("browser: https://twitter.com/sample_dev\n", Do("tap twitter"));
        Assert.StartsWith("mail to developer@mail.example: FlowerWallpapers\ntext\n", Do("tap e-mail"));
        Assert.StartsWith(MainPage, Do("back"));
        Assert.Equal("== closed\n", Do("back"));
    }

    [Fact]
    public void ListsTheThumbnailOfEveryPhotoOfEveryPost()
    {
        Assert.Equal(MainPage + List("1/rose", "1/sky", "2/moon") + MainBar, Start());

        // A photo without a 480 size is left out; one without a 100 size gets no thumbnail, not the one before it.
        File.Delete(Path.Combine(folder, "wallpaperblog.example", "1/sky_480.jpg"));
        File.Delete(Path.Combine(folder, "wallpaperblog.example", "2/moon_100.jpg"));
        Assert.StartsWith(MainPage + List("1/rose") + "1: image  (failed", Do("tap refresh"));
        Assert.Contains($"image {Blog}2/moon_480.jpg (opened)", Do("select 1"));
    }

    [Fact]
    public void RefreshLoadsTheListAgain()
    {
        Start();
        // The server reads the folder at each request, so the new post shows up only after
        // refresh.
        Photo("3/sun");

        Assert.Equal(MainPage + List("1/rose", "1/sky", "2/moon", "3/sun") + MainBar, Do("tap refresh"));
    }

    [Fact]
    public async Task SelectingAThumbnailPreviewsIts480Picture()
    {
        Start();

        Assert.Equal($"== ImagePrev\nLOVE WALLPAPERS\npreview\nimage {Blog}1/sky_480.jpg (opened)\nappbar: [save]\n", Do("select 1"));

        Do("back");
        await tumblr.StopAsync();
        var screen = Do("select 0");
        Assert.StartsWith("MessageBox Ошибка загрузки!: ", screen);
        Assert.DoesNotContain("(progress)", screen);
    }

    [Fact]
    public async Task SaveWritesTheDownloadedPictureToThePhone()
    {
        Start();
        Do("select 2");

        var screen = Do("tap save");

        var saved = Assert.Single(Directory.GetFiles(Path.Combine(folder, "Pictures")));
        Assert.StartsWith($"saved picture: {saved}\n", screen);
        Assert.Matches($@"/wallpapers{DateTime.Now.Year}_{DateTime.Now.Month}_\d+_\d+\.jpg$", saved);
        Assert.Equal("2/moon480", File.ReadAllText(saved));
        Assert.Contains("\nКартинка сохранена в галерею телефона!\n", screen);

        await tumblr.StopAsync();
        screen = Do("tap save");
        Assert.StartsWith("MessageBox Ошибка загрузки!: ", screen);
        Assert.DoesNotContain("(progress)", screen);
    }

    [Fact]
    public void BackShowsTheListAgainWithNothingSelected()
    {
        Start();
        Do("select 0");

        Assert.Equal(MainPage + List("1/rose", "1/sky", "2/moon") + MainBar, Do("back"));
        // ListBox raises SelectionChanged only when the index changes, so index 0 opens the
        // preview again only if the selection was reset when the list came back.
        Assert.StartsWith("== ImagePrev", Do("select 0"));
    }
}
