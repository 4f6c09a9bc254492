/*
 * Drives the Yelper phone app end to end through the Phone host, against a local DataService
 * seeded from seed.txt. Each test gets a new service on a free loopback port, which is set as the
 * default web proxy so the app's requests reach it, plus its own temporary storage folder that
 * Dispose deletes. Tests tap, type, go back and wait for text on the rendered screen. Calling
 * Start again within one test relaunches the app on the same storage, which is how remembered
 * state is checked. Parallel runs are disabled because the proxy, YelperStatic.App and the host's
 * dispatcher are static state shared by all tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Yelper.Phone;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PhoneTests : IDisposable
{
    readonly DataService service;
    readonly string storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    Phone phone;

    public PhoneTests()
    {
        // Port 0 makes the system pick a free port. The listener is stopped again so DataService
        // can bind that port.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        service = new DataService(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.txt"));
        service.Start();
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    public void Dispose()
    {
        service.Stop();
        Directory.Delete(storage, true);
    }

    Phone Start(bool activated = false)
    {
        // Cleared before every start because a second Start in the same test relaunches the app in
        // the same process.
        YelperStatic.App = null;
        // A 50 ms quiet time makes each action return soon. Slower network replies are then
        // awaited with WaitFor.
        return phone = new Phone(typeof(App).Assembly, storage, activated, 50);
    }

    void SignIn(bool remember)
    {
        phone.Tap("Sign in");
        phone.Type("TextBoxUsername", "alice");
        phone.Type("PasswordBox", "wonderland");
        if (remember) phone.Tap("remember me");
        // The lowercase text matches the login page's button exactly, and Tap prefers an exact
        // match, so the "Sign in" menu item is not chosen.
        phone.Tap("sign in");
        phone.WaitFor("[Sign out]");
    }

    [Fact]
    public void LaunchShowsTheThirtyNewestYelps()
    {
        // Adds 40 month-old yelps so that more than 30 exist, which lets the count below check the
        // limit.
        for (var i = 0; i < 40; i++) service.Add(new User { Username = "dave" }, "old news", DateTime.UtcNow.AddDays(-30));
        var screen = Start().WaitFor("ALICE");
        Assert.Contains("*public timeline*", screen);
        Assert.Contains("app bar: [new (disabled)] [refresh] menu: [Sign in] [About]", screen);
        // The two-space indent comes from Render nesting the items of a list.
        Assert.Contains("image http://www.microblog.example/Content/profileimages/alice.png\n  ALICE\n  Thanks @bob\n  1 min\n", screen);
        Assert.True(screen.IndexOf("Thanks @bob") < screen.IndexOf("Hello everyone"));
        // Each yelp renders exactly one image line, so this counts the yelps shown.
        Assert.Equal(30, screen.Split('\n').Count(l => l.Contains("image ")));
    }

    [Fact]
    public void PagesOpenAndTheBackKeyReturnsThenCloses()
    {
        Start().Tap("About");
        Assert.Contains("Yelper, a microblog client", phone.Screen);
        phone.Back();
        phone.Open("/Settings");
        Assert.StartsWith("settings", phone.Screen);
        phone.Back();
        Assert.Contains("*public timeline*", phone.Screen);
        // On the first page there is nothing to go back to, so Back closes the app.
        phone.Back();
        Assert.True(phone.Closed);
    }

    [Fact]
    public void RefreshReloadsThePublicTimeline()
    {
        Start().WaitFor("ALICE");
        service.Add(new User { Username = "bob" }, "fresh news", DateTime.UtcNow);
        phone.Tap("refresh");
        phone.WaitFor("fresh news");
    }

    [Fact]
    public void WrongOrEmptyPasswordKeepsTheLoginPage()
    {
        Start().Tap("Sign in");
        phone.Type("TextBoxUsername", "alice");
        foreach (var password in new[] { "wrong", "" })
        {
            var checkedCredentials = new ManualResetEventSlim();
            // A new handler and event each round, subscribed before the tap so the completion
            // cannot be missed.
            YelperStatic.App.CheckCredentialsCompleted += (s, e) => checkedCredentials.Set();
            phone.Type("PasswordBox", password);
            phone.Tap("sign in");
            Assert.True(checkedCredentials.Wait(20000));
            // Waits until no "(disabled)" text is left on screen, then checks that the login page
            // still holds the username.
            Assert.Contains("[TextBoxUsername: alice]", phone.WaitFor("(disabled)", false));
        }
        phone.Back();
        SignIn(remember: false);
        Assert.Contains("*public timeline*", phone.Screen);
    }

    [Fact]
    public void SignInLoadsMyTimelineAndMentionsAndIsRemembered()
    {
        Start();
        SignIn(remember: true);
        Assert.Contains("*public timeline* | my timeline | mentions", phone.Screen);
        Assert.Contains("app bar: [new] [refresh] menu: [Sign out] [About]", phone.Screen);
        phone.Tap("my timeline");
        Assert.DoesNotContain("BOB", phone.WaitFor("Hello everyone"));
        phone.Tap("mentions");
        Assert.DoesNotContain("Hello everyone", phone.WaitFor("Coffee time with @bob and @alice"));
        // The relaunch reuses the storage folder, so a remembered sign-in shows Sign out without
        // signing in again.
        Start().WaitFor("[Sign out]");
    }

    [Fact]
    public void SignOutForgetsTheCredentials()
    {
        Start();
        SignIn(remember: true);
        phone.Tap("Sign out");
        var screen = phone.WaitFor("[Sign in]");
        // The newline right after the header shows that my timeline and mentions are gone from the
        // pivot.
        Assert.Contains("*public timeline*\n", screen);
        Assert.Contains("[new (disabled)]", screen);
        Assert.DoesNotContain("Sign out", Start().WaitFor("ALICE"));
    }

    [Fact]
    public void NewYelpIsPostedForTheSignedInUser()
    {
        Start();
        SignIn(remember: false);
        phone.Tap("new");
        phone.Back();
        phone.Tap("new");
        Assert.Contains("new yelp\nalice\n", phone.Screen);
        phone.Type("TextBoxYelp", "Loving the #phone");
        phone.Tap("send");
        phone.WaitFor("*public timeline*");
        phone.Tap("my timeline");
        phone.Tap("refresh");
        // The expected text shows the typed hash as a different character, so it does not equal
        // the input.
        Assert.Contains("ALICE\n  Loving the \u03bbphone", phone.WaitFor("Loving"));

        var saved = new ManualResetEventSlim();
        YelperStatic.App.AddYelpCompleted += (s, e) => saved.Set();
        // Two posts in a row imitate a double tap, and the single matching line afterwards shows
        // that only one was stored.
        YelperStatic.App.AddYelpAsync(new Yelper.API.Yelp { Message = "tapped twice" });
        YelperStatic.App.AddYelpAsync(new Yelper.API.Yelp { Message = "tapped twice" });
        Assert.True(saved.Wait(20000));
        phone.Tap("refresh");
        Assert.Single(phone.WaitFor("tapped twice").Split('\n'), l => l.Contains("tapped twice"));

        phone.Tap("new");
        phone.Type("TextBoxYelp", "Offline for now");
        saved.Reset();
        // With the service stopped the send fails, yet AddYelpCompleted still fires, and the new
        // yelp page stays open for another try.
        service.Stop();
        phone.Tap("send");
        Assert.True(saved.Wait(20000));
        phone.Type("TextBoxYelp", "Offline for now");
        Assert.StartsWith("new yelp", phone.Screen);
    }

    [Fact]
    public void TappingAYelpShowsItAndItsLinkOpensTheBrowser()
    {
        Start().WaitFor("BOB");
        phone.Tap("BOB");
        Assert.Contains("BOB\n@alice welcome! The docs are at <http://www.microblog.example/help>", phone.Screen);
        phone.Tap("http://www.microblog.example/help");
        Assert.Contains("the browser opens http://www.microblog.example/help", phone.Screen);
    }

    [Fact]
    public void ComingBackRestoresTheSelectedYelpAndTheSignIn()
    {
        Start();
        SignIn(remember: false);
        phone.Tap("BOB");
        phone.Deactivate();
        Start(activated: true).WaitFor("*public timeline* | my timeline | mentions");
        // After activation the detail page, opened directly, shows the yelp that was selected
        // before deactivating.
        phone.Open("/YelpDetail");
        Assert.Contains("@alice welcome!", phone.Screen);
    }
}
