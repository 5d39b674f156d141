/*
 * Exercises Obvibex.FlickrMCE through its public methods against the FlickrNet data file, checking
 * the pipe-delimited strings it returns and its settings under the current user's registry. The
 * constructor runs before each test and deletes the Obvibex subtree, so each test starts with no
 * stored key and no page size. SetItemsPerPage writes a smaller page size for the paging tests.
 * Failures are expected as strings that begin with the exception's type name, not as thrown
 * exceptions. FavoriteFlagFollowsAddAndRemove ends by removing the favourite it added, which
 * leaves the list that FavoritesListAndStep expects.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Obvibex;
using Xunit;

// One class, so that the tests run one at a time: they share the registry and the service's favourites.
public class FlickrMCETests
{
    /// <summary>
    /// The token of the account the data marks as signed in: sign-in hands it back for any issued
    /// frob, and the tests pass it as the caller's token.
    /// </summary>
    private const string Token = "72157601000000001-a1c3e5f7b9d2a4c6";
    private const string Subkey = "SOFTWARE\\Obvibex\\FlickrMCE";
    /// <summary>
    /// Must match StaticUrl in the stub Flickr, since every expected photo and icon address is
    /// built from it.
    /// </summary>
    private const string Url = "https://live.staticflickr.com/";
    /// <summary>
    /// A new instance for each test, because xUnit constructs the class once per test method.
    /// </summary>
    private readonly FlickrMCE flickrMCE = new FlickrMCE();

    public FlickrMCETests()
    {
        // false lets the delete pass when the subtree is absent, as on the first run; with true,
        // DeleteSubKeyTree would throw there.
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Obvibex", false);
    }

    private static void SetItemsPerPage(int items)
    {
        // CreateSubKey opens the key if it already exists, so this overwrites any page size that
        // FlickrMCE wrote earlier.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Subkey))
            key.SetValue("ItemsPerPage", items);
    }

    [Fact]
    public void ObjectSafetyOffersScriptingSafety()
    {
        // Found by the same IObjectSafety GUID that Program uses, and called through reflection;
        // Single also fails the test if more than one interface carries that GUID.
        Type objectSafety = typeof(FlickrMCE).GetInterfaces().Single(i => i.GUID == new Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"));
        // The two ints are out parameters: Invoke writes the supported and enabled options back
        // into this array, which is where options[1] and options[2] are read after the call.
        object[] options = { Guid.Empty, 0, 0 };
        Assert.Equal(0, objectSafety.GetMethod("GetInterfaceSafetyOptions").Invoke(flickrMCE, options));
        // 3 combines INTERFACESAFE_FOR_UNTRUSTED_CALLER (1) and INTERFACESAFE_FOR_UNTRUSTED_DATA
        // (2).
        Assert.Equal(3, options[1]);
        Assert.Equal(3, options[2]);
        Assert.Equal(0, objectSafety.GetMethod("SetInterfaceSafetyOptions").Invoke(flickrMCE, new object[] { Guid.Empty, 3, 3 }));
    }

    [Fact]
    public void SignInGivesTheTokenForTheFrob()
    {
        // authenticate issues a frob and returns the sign-in address. authenticate2 then exchanges
        // that frob for the token, so the order matters.
        Assert.StartsWith("https://www.flickr.com/services/auth/?api_key=", flickrMCE.authenticate());
        string token = flickrMCE.authenticate2();
        Assert.Equal(Token, token);
        Assert.Equal("TRUE", flickrMCE.isAuthenticated(token));
    }

    [Fact]
    public void SignInFailsWithoutAFrobOrWithABadToken()
    {
        // Called before any authenticate, authenticate2 fails, and the failure comes back as text
        // rather than as a throw.
        Assert.StartsWith("FlickrNet.FlickrException", flickrMCE.authenticate2());
        Assert.StartsWith("FlickrNet.FlickrException", flickrMCE.isAuthenticated("bad"));
        // A bad token gives this fixed string here instead of exception text.
        Assert.Equal("NOT LOGGED IN", flickrMCE.getLoggedInName("bad"));
    }

    [Fact]
    public void AuthKeyIsFalseUntilSetThenRemembered()
    {
        // With the registry cleared, no key is stored. The new instance below reads the saved key
        // back, so the key outlives the object that set it.
        Assert.Equal("FALSE", flickrMCE.getAuthKey());
        Assert.Equal("SUCCESS", flickrMCE.setAuthKey(Token));
        Assert.Equal(Token, new FlickrMCE().getAuthKey());
    }

    [Fact]
    public void ItemsPerPageIsWrittenWhenMissing()
    {
        // Reading the size with no stored value writes the default 25 back. The second half checks
        // the same after setAuthKey has run on a cleared registry.
        Assert.Equal(25, flickrMCE.getItemsPerPage());
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey))
            Assert.Equal(25, key.GetValue("ItemsPerPage"));
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Obvibex");
        flickrMCE.setAuthKey(Token);
        Assert.Equal(25, flickrMCE.getItemsPerPage());
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey))
            Assert.Equal(25, key.GetValue("ItemsPerPage"));
        // An event source that cannot be registered: Mono's file event log in a folder that cannot be made.
        Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\Obvibex");
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:/proc/flickrmce");
        try
        {
            // The first page still comes back when the event source cannot be registered, and the
            // default is still written.
            Assert.StartsWith("1001|", flickrMCE.getTagPhotos(Token, "sea", 1));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey))
                Assert.Equal(25, key.GetValue("ItemsPerPage"));
        }
        finally
        {
            // The variable is process-wide, so it is cleared even when an assertion fails, before
            // other tests run.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
        }
    }

    [Fact]
    public void LoggedInNameIsTheTokensUser()
    {
        Assert.Equal("alice", flickrMCE.getLoggedInName(Token));
    }

    [Fact]
    public void PhotosetsListTheirPhotos()
    {
        // Each photoset gives its id, its title and its primary photo's square thumbnail, with the
        // sets in data order.
        Assert.Equal("72157601000000101|Seaside|" + Url + "1002_s.jpg|72157601000000102|Around town|" + Url + "1005_s.jpg",
            flickrMCE.getPhotosets(Token));
        Assert.Equal("1005|" + Url + "1005_m.jpg|Night market||1004|" + Url + "1004_m.jpg|Garden cat",
            flickrMCE.getPhotosetPhotos("72157601000000102", Token));
    }

    [Fact]
    public void PhotosetPoplistMarksTheSelectedSet()
    {
        // Each set gives its id, then SELECTED or NOTSELECTED, then its title; only the set whose
        // id matches the second argument is SELECTED.
        Assert.Equal("72157601000000101|NOTSELECTED|Seaside|72157601000000102|SELECTED|Around town",
            flickrMCE.getPhotosetsPoplistId(Token, "72157601000000102"));
    }

    [Fact]
    public void PhotosetStepsToNeighbours()
    {
        Assert.Equal("1002", flickrMCE.getMyNextPhotosetPhoto(Token, "1001", "72157601000000101"));
        Assert.Equal("1002", flickrMCE.getMyPreviousPhotosetPhoto(Token, "1003", "72157601000000101"));
    }

    [Fact]
    public void SteppingWrapsAroundInPhotosetsFavoritesAndInterestingPhotos()
    {
        // Next past the last photo returns the first, and previous before the first returns the
        // last, in all three lists.
        Assert.Equal("1001", flickrMCE.getMyNextPhotosetPhoto(Token, "1003", "72157601000000101"));
        Assert.Equal("1003", flickrMCE.getMyPreviousPhotosetPhoto(Token, "1001", "72157601000000101"));
        Assert.Equal("2001", flickrMCE.getMyNextFavoritePhoto(Token, "2003", 1));
        Assert.Equal("2003", flickrMCE.getMyPreviousFavoritePhoto(Token, "2001", 1));
        Assert.Equal("2001", flickrMCE.getNextInterestingPhoto(Token, "3003", 1));
        Assert.Equal("3003", flickrMCE.getPreviousInterestingPhoto(Token, "2001", 1));
    }

    [Fact]
    public void TagPhotosAreTheMostInterestingFirst()
    {
        // The tags arrive URL-encoded: %2C is a comma, so this searches sea or cat. Each photo
        // gives four fields (id, small URL, title and the owner's real name), most interesting
        // first.
        Assert.StartsWith("1001|" + Url + "1001_m.jpg|Harbour at dawn|Alice Marsh|3002|" + Url + "3002_m.jpg|Lighthouse|Carol Dune|2003|",
            flickrMCE.getTagPhotos(Token, "sea%2Ccat", 1));
        // Tag stepping returns the neighbour's id and the page it sits on.
        Assert.Equal("1002|1", flickrMCE.getTagNextPhoto(Token, "3002", "sea", 1));
        Assert.Equal("3002|1", flickrMCE.getTagPreviousPhoto(Token, "1002", "sea", 1));
    }

    [Fact]
    public void TagSteppingCrossesPages()
    {
        // At two per page, the sea results run 1001 and 3002 on page 1, then 1002 and 1003 on page
        // 2, with 2004 last on page 3. Stepping from a page edge therefore lands on the next page.
        SetItemsPerPage(2);
        Assert.Equal("1002|" + Url + "1002_m.jpg|Beach huts|Alice Marsh|1003|" + Url + "1003_m.jpg|Old pier|Alice Marsh",
            flickrMCE.getTagPhotos(Token, "sea", 2));
        Assert.Equal("1002|2", flickrMCE.getTagNextPhoto(Token, "3002", "sea", 1));
        // Next from the last photo wraps to the first photo, on page 1.
        Assert.Equal("1001|1", flickrMCE.getTagNextPhoto(Token, "2004", "sea", 3));
        Assert.Equal("3002|1", flickrMCE.getTagPreviousPhoto(Token, "1002", "sea", 2));
        // Previous from the very first photo returns that same photo rather than wrapping to the
        // last.
        Assert.Equal("1001|1", flickrMCE.getTagPreviousPhoto(Token, "1001", "sea", 1));
    }

    [Fact]
    public void UserPhotosStepThroughTheUsersPhotos()
    {
        // The user's photos come in data order, with the same four fields as the tag results.
        Assert.Equal("2001|" + Url + "2001_m.jpg|Bridge at night|Bob Fenwick|2002|" + Url + "2002_m.jpg|Rainy street|Bob Fenwick|"
            + "2003|" + Url + "2003_m.jpg|Sleeping cat|Bob Fenwick|2004|" + Url + "2004_m.jpg|Seagulls|Bob Fenwick",
            flickrMCE.getUserPhotos(Token, "10000002@N00", 1));
        Assert.Equal("2003|1", flickrMCE.getUserNextPhoto(Token, "2002", "10000002@N00", 1));
        Assert.Equal("2001|1", flickrMCE.getUserPreviousPhoto(Token, "2002", "10000002@N00", 1));
    }

    [Fact]
    public void UserSteppingCrossesPages()
    {
        SetItemsPerPage(2);
        // 2001 to 2004 at two per page puts 2003 first on page 2, so the next photo after 2002 is
        // reported on page 2.
        Assert.Equal("2003|2", flickrMCE.getUserNextPhoto(Token, "2002", "10000002@N00", 1));
        // From 2004, the last photo, next wraps to 2001 on page 1.
        Assert.Equal("2001|1", flickrMCE.getUserNextPhoto(Token, "2004", "10000002@N00", 2));
        Assert.Equal("2002|1", flickrMCE.getUserPreviousPhoto(Token, "2003", "10000002@N00", 2));
    }

    [Fact]
    public void MyPhotosAreTheSignedInUsers()
    {
        // Each photo takes four fields, so every fourth field, starting at the first, is a photo
        // id.
        Assert.Equal(new[] { "1001", "1002", "1003", "1004", "1005" },
            flickrMCE.getMyPhotos(Token, 1).Split('|').Where((field, i) => i % 4 == 0));
        Assert.Equal("1002|1", flickrMCE.getMyNextPhoto(Token, "1001", 1));
        Assert.Equal("1004|1", flickrMCE.getMyPreviousPhoto(Token, "1005", 1));
    }

    [Fact]
    public void FavoritesListAndStep()
    {
        // Favourites come in the order they appear in the data, not by interestingness.
        Assert.Equal("2001|" + Url + "2001_m.jpg|Bridge at night|Bob Fenwick|3002|" + Url + "3002_m.jpg|Lighthouse|Carol Dune|"
            + "2003|" + Url + "2003_m.jpg|Sleeping cat|Bob Fenwick", flickrMCE.getFavoritePhotos(Token, 1));
        Assert.Equal("3002", flickrMCE.getMyNextFavoritePhoto(Token, "2001", 1));
        Assert.Equal("2001", flickrMCE.getMyPreviousFavoritePhoto(Token, "3002", 1));
    }

    [Fact]
    public void FavoriteFlagFollowsAddAndRemove()
    {
        // 1004 starts out as no favourite. The last removal finds nothing to remove and reports
        // FAILED rather than an exception.
        Assert.Equal("FALSE", flickrMCE.PhotoIsFavorite(Token, "1004"));
        Assert.Equal("SUCCESS", flickrMCE.addFavorite(Token, "1004"));
        Assert.Equal("TRUE", flickrMCE.PhotoIsFavorite(Token, "1004"));
        Assert.Equal("SUCCESS", flickrMCE.removeFavorite(Token, "1004"));
        Assert.Equal("FALSE", flickrMCE.PhotoIsFavorite(Token, "1004"));
        Assert.Equal("FAILED", flickrMCE.removeFavorite(Token, "1004"));
    }

    [Fact]
    public void ContactsListNameIconAndRealName()
    {
        // Each contact gives its id, user name, buddy icon address and real name.
        Assert.Equal("10000002@N00|bob|" + Url + "buddyicons/10000002@N00.jpg|Bob Fenwick|10000003@N00|carol|" + Url + "buddyicons/10000003@N00.jpg|Carol Dune",
            flickrMCE.getMyContacts(Token));
    }

    [Fact]
    public void InterestingPhotosAreTheMostInterestingFirst()
    {
        Assert.StartsWith("2001|" + Url + "2001_m.jpg|Bridge at night|Bob Fenwick|1001|", flickrMCE.getInterestingPhotos(Token, 1));
        Assert.Equal("1001", flickrMCE.getNextInterestingPhoto(Token, "2001", 1));
        Assert.Equal("2001", flickrMCE.getPreviousInterestingPhoto(Token, "1001", 1));
        // Wrapping both strings in '|' makes the check match a whole field, so the random photo
        // must be one of the listed fields, not part of one.
        Assert.Contains("|" + flickrMCE.getRandomPhoto(Token) + "|", "|" + flickrMCE.getInterestingPhotos(Token, 1) + "|");
    }

    [Fact]
    public void PhotoDetails()
    {
        Assert.Equal("Harbour at dawn", flickrMCE.getPhotoTitle(Token, "1001"));
        Assert.Equal("Fishing boats before the tide turned.", flickrMCE.getPhotoDescription(Token, "1001"));
        Assert.Equal("alice", flickrMCE.getPhotoUsername(Token, "1001"));
        Assert.Equal("10000001@N00", flickrMCE.getPhotoUserId(Token, "1001"));
        // Formatted through ToString so the expectation follows the current culture's date format.
        Assert.Equal(new DateTime(2006, 7, 1, 5, 40, 0).ToString(), flickrMCE.getPhotoDateTaken(Token, "1001"));
        Assert.Equal(Url + "1001_s.jpg", flickrMCE.getPhotoThumbnailURL(Token, "1001"));
        Assert.Equal(Url + "1001.jpg", flickrMCE.getPhotoMediumURL(Token, "1001"));
        // A 2000 limit still gives the 1024-wide _b size, so the original photo is wider than
        // 2000.
        Assert.Equal(Url + "1001_b.jpg", flickrMCE.getPhotoLargeURL(Token, "1001", 2000));
        // An unknown photo id gives the exception text rather than a throw.
        Assert.StartsWith("FlickrNet.FlickrException", flickrMCE.getPhotoTitle(Token, "9999"));
    }

    [Fact]
    public void LargeURLIsTheLargestSizeNotWiderThanMaxSize()
    {
        // The sizes are 75, 100, 240, 500 and 1024 wide, then the original. The largest one not
        // wider than the limit wins, so a 1024 limit still takes _b, and the original fits only at
        // 3000. Below 75 nothing fits, and the result is empty.
        Assert.Equal(Url + "1001_b.jpg", flickrMCE.getPhotoLargeURL(Token, "1001", 1024));
        Assert.Equal(Url + "1001_o.jpg", flickrMCE.getPhotoLargeURL(Token, "1001", 3000));
        Assert.Equal("", flickrMCE.getPhotoLargeURL(Token, "1001", 74));
    }

    [Fact]
    public void GeodataIsThePhotosPlace()
    {
        Assert.Equal("TRUE", flickrMCE.PhotoIsGeocoded(Token, "1001"));
        // Each number goes through ToString so the decimal separator matches the current culture.
        Assert.Equal((-1.9876).ToString() + "|" + 50.7148.ToString(), flickrMCE.getGeocode(Token, "1001"));
        // 1003 has no location, so both calls report FALSE.
        Assert.Equal("FALSE", flickrMCE.PhotoIsGeocoded(Token, "1003"));
        Assert.Equal("FALSE", flickrMCE.getGeocode(Token, "1003"));
    }
}
