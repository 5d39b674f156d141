// Stand-in for the FlickrNet library and the Flickr service: answers the calls that Obvibex.FlickrMCE makes
// from FlickrNet.xml, which ships beside this assembly. Favourites changed here last for the rest of the process.
// Sign-in is a plain stand-in: a frob issued here is approved for the data's signed-in account.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace FlickrNet
{
    public class Flickr
    {
        private const string StaticUrl = "https://live.staticflickr.com/";
        private static readonly int[] sizeWidths = { 75, 100, 240, 500, 1024 };
        private static readonly string[] sizeSuffixes = { "_s", "_t", "_m", "", "_b" };
        private static readonly List<string> frobs = new List<string>();
        private static XElement data;
        private string apiKey;

        public string AuthToken;

        /// <summary>
        /// sharedSecret is ignored here; FlickrNet keeps it to sign each request with an api_sig.
        /// </summary>
        public Flickr(string apiKey, string sharedSecret)
        {
            this.apiKey = apiKey;
        }

        public Flickr(string apiKey, string sharedSecret, string authToken) : this(apiKey, sharedSecret)
        {
            AuthToken = authToken;
        }

        // The stand-in keeps no cache of answers, so there is nothing to flush.
        public static void FlushCache() { }

        private static XElement Data
        {
            get
            {
                if (data == null)
                    data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlickrNet.xml"));
                return data;
            }
        }

        private static XElement Find(string kind, string id)
        {
            XElement found = Data.Elements(kind).FirstOrDefault(e => (string)e.Attribute("id") == id);
            if (found == null)
                throw new FlickrException(kind + " not found: " + id);
            return found;
        }

        private static IEnumerable<string> Ids(XElement element, string attribute)
        {
            return ((string)element.Attribute(attribute) ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static string Url(string photoId, string suffix)
        {
            return StaticUrl + photoId + suffix + ".jpg";
        }

        /// <summary>
        /// Image addresses here are built from the photo id alone, while real Flickr image
        /// addresses also hold the photo's server and secret.
        /// </summary>
        private static Photo ToPhoto(XElement photo)
        {
            Photo p = new Photo();
            p.PhotoId = (string)photo.Attribute("id");
            p.SmallUrl = Url(p.PhotoId, "_m");
            p.Title = (string)photo.Attribute("title");
            p.UserId = (string)photo.Attribute("owner");
            return p;
        }

        private static Photos Page(IEnumerable<XElement> photos, int perPage, int page)
        {
            Photos result = new Photos();
            result.PhotoCollection = new PhotoCollection(photos.Skip((page - 1) * perPage).Take(perPage).Select(ToPhoto));
            return result;
        }

        private static IEnumerable<XElement> ByInterestingness(IEnumerable<XElement> photos)
        {
            return photos.OrderByDescending(e => (int)e.Attribute("interestingness"));
        }

        private static XElement Favorite(string userId, string photoId)
        {
            return Data.Elements("favorite").FirstOrDefault(e => (string)e.Attribute("user") == userId && (string)e.Attribute("photo") == photoId);
        }

        // The account that AuthToken belongs to, or null.
        private XElement Account()
        {
            return Data.Elements("user").FirstOrDefault(e => AuthToken != null && (string)e.Attribute("token") == AuthToken);
        }

        // The account that a call acting for a user acts for.
        private string CallerId()
        {
            XElement user = Account();
            if (user == null)
                throw new FlickrException("Invalid auth token");
            return (string)user.Attribute("id");
        }

        public string AuthGetFrob()
        {
            string frob = Guid.NewGuid().ToString("N");
            frobs.Add(frob);
            return frob;
        }

        /// <summary>
        /// Unlike FlickrNet, no api_sig is added, so the address carries only the key, the
        /// permission and the frob.
        /// </summary>
        public string AuthCalcUrl(string frob, AuthLevel authLevel)
        {
            return "https://www.flickr.com/services/auth/?api_key=" + apiKey + "&perms=" + authLevel.ToString().ToLower() + "&frob=" + frob;
        }

        /// <summary>
        /// FlickrNet asks the service here instead, which refuses a frob that its user has not yet
        /// approved in the browser.
        /// </summary>
        public Auth AuthGetToken(string frob)
        {
            if (!frobs.Contains(frob))
                throw new FlickrException("Invalid frob");
            Auth auth = new Auth();
            auth.Token = (string)Find("user", (string)Data.Attribute("signedin")).Attribute("token");
            return auth;
        }

        public User TestLogin()
        {
            User user = new User();
            user.UserId = CallerId();
            user.Username = (string)Find("user", user.UserId).Attribute("name");
            return user;
        }

        public Person PeopleGetInfo(string userId)
        {
            Person person = new Person();
            person.RealName = (string)Find("user", userId).Attribute("realname");
            person.BuddyIconUrl = StaticUrl + "buddyicons/" + userId + ".jpg";
            return person;
        }

        public Photosets PhotosetsGetList()
        {
            string userId = CallerId();
            Photosets sets = new Photosets();
            sets.PhotosetCollection = Data.Elements("photoset").Where(e => (string)e.Attribute("owner") == userId).Select(e => new Photoset
            {
                PhotosetId = (string)e.Attribute("id"),
                Title = (string)e.Attribute("title"),
                PrimaryPhotoId = (string)e.Attribute("primary")
            }).ToArray();
            return sets;
        }

        public Photo[] PhotosetsGetPhotos(string photosetId)
        {
            return Ids(Find("photoset", photosetId), "photos").Select(id => ToPhoto(Find("photo", id))).ToArray();
        }

        public Photos PhotosSearch(PhotoSearchOptions options)
        {
            IEnumerable<XElement> photos = Data.Elements("photo");
            if (options.UserId != null)
            {
                Find("user", options.UserId);
                photos = photos.Where(e => (string)e.Attribute("owner") == options.UserId);
            }
            if (!string.IsNullOrEmpty(options.Tags))
            {
                string[] tags = options.Tags.ToLower().Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                photos = photos.Where(e => Ids(e, "tags").Intersect(tags).Any());
            }
            if (options.SortOrder == PhotoSearchSortOrder.InterestingnessDesc)
                photos = ByInterestingness(photos);
            return Page(photos, options.PerPage, options.Page);
        }

        public Photos InterestingnessGetList()
        {
            return InterestingnessGetList(PhotoSearchExtras.All, 100, 1);
        }

        public Photos InterestingnessGetList(PhotoSearchExtras extras, int perPage, int page)
        {
            // extras is ignored here; FlickrNet passes it to the service to ask for extra fields
            // on each photo.
            return Page(ByInterestingness(Data.Elements("photo")), perPage, page);
        }

        public Photos FavoritesGetList(int perPage, int page)
        {
            string userId = CallerId();
            IEnumerable<XElement> favorites = Data.Elements("favorite").Where(e => (string)e.Attribute("user") == userId);
            return Page(favorites.Select(e => Find("photo", (string)e.Attribute("photo"))), perPage, page);
        }

        public bool FavoritesAdd(string photoId)
        {
            string userId = CallerId();
            Find("photo", photoId);
            if (Favorite(userId, photoId) != null)
                return false;
            Data.Add(new XElement("favorite", new XAttribute("user", userId), new XAttribute("photo", photoId)));
            return true;
        }

        public bool FavoritesRemove(string photoId)
        {
            XElement favorite = Favorite(CallerId(), photoId);
            if (favorite == null)
                return false;
            favorite.Remove();
            return true;
        }

        public Contacts ContactsGetList()
        {
            Contacts contacts = new Contacts();
            contacts.ContactCollection = Ids(Find("user", CallerId()), "contacts").Select(id => new Contact
            {
                UserId = id,
                UserName = (string)Find("user", id).Attribute("name")
            }).ToArray();
            return contacts;
        }

        public PhotoInfo PhotosGetInfo(string photoId)
        {
            XElement photo = Find("photo", photoId);
            XElement account = Account();
            PhotoInfo info = new PhotoInfo();
            info.Title = (string)photo.Attribute("title");
            info.Description = (string)photo.Attribute("description");
            info.SquareThumbnailUrl = Url(photoId, "_s");
            info.MediumUrl = Url(photoId, "");
            info.Owner = new Owner();
            info.Owner.UserId = (string)photo.Attribute("owner");
            info.Owner.UserName = (string)Find("user", info.Owner.UserId).Attribute("name");
            info.Dates = new Dates();
            info.Dates.TakenDate = (DateTime)photo.Attribute("taken");
            if (account != null && Favorite((string)account.Attribute("id"), photoId) != null)
                info.IsFavourite = 1;
            if (photo.Attribute("accuracy") != null)
            {
                info.Location = new Location();
                info.Location.Accuracy = (GeoAccuracy)(int)photo.Attribute("accuracy");
                info.Location.Latitude = (double)photo.Attribute("latitude");
                info.Location.Longitude = (double)photo.Attribute("longitude");
            }
            return info;
        }

        // Every size narrower than the original, then the original, smallest first.
        public Sizes PhotosGetSizes(string photoId)
        {
            int width = (int)Find("photo", photoId).Attribute("width");
            List<Size> sizes = new List<Size>();
            for (int i = 0; i < sizeWidths.Length && sizeWidths[i] < width; i++)
                sizes.Add(new Size { Width = sizeWidths[i], Source = Url(photoId, sizeSuffixes[i]) });
            sizes.Add(new Size { Width = width, Source = Url(photoId, "_o") });
            Sizes result = new Sizes();
            result.SizeCollection = sizes.ToArray();
            return result;
        }
    }
}
