/*
 * Exposes Flickr sign-in, photo browsing and favourites to script in an IE-rendered page, through
 * a COM-visible class that wraps the FlickrNet client. Every public method builds a new Flickr
 * client from the application key and secret, plus the caller's token where one is passed. The
 * only state kept between calls is the frob that authenticate stores for authenticate2, so those
 * two must run in that order on the same instance. Results come back as flat strings: lists are
 * pipe-separated records, navigation calls return a photo id (for tag and user views, with a page
 * number), and most failures return the exception text in place of data. Page size and the stored
 * token live under a per-user registry key.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices; //COM functions
using System.Windows.Forms;
using Microsoft.Win32;
using FlickrNet;

namespace Obvibex
{
    // IObjectSafety interface is only used by this specific COM
    //component in order to make it safe for instantiating from scripts
    //in an IE rendered HTML page
    [ComVisible(true), 
        ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class FlickrMCE : IObjectSafety
    {
        /// <summary>
        /// Frob from the most recent authenticate call. authenticate2 exchanges it for a token, so
        /// both calls must reach the same COM instance, with the user approving the sign-in URL in
        /// between.
        /// </summary>
        private string tempFrob;
        /// <summary>
        /// Application key and secret. Every method passes them to the Flickr constructor, together
        /// with the user's token when one is given.
        /// </summary>
        private string ApiKey = "YOUR_FLICKR_API_KEY";
        private string SharedSecret = "YOUR_FLICKR_SHARED_SECRET";

        /// <summary>
        /// Public parameterless constructor, which COM activation needs to create the object from
        /// script; nothing is set up here.
        /// </summary>
        public FlickrMCE()
        {
        }

        //The code to implement the IObjectSafety interface
        //so that IE will allow this control to be instantiated

        private const Int32 S_OK = 0;
        /// <summary>
        /// The two safety flags are separate bits, so OR-ing them gives 3, meaning safe for
        /// untrusted callers and for untrusted data.
        /// </summary>
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        private const Int32 INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        /// <summary>
        /// Reports both flags as supported and as already enabled for any interface id asked about,
        /// then returns S_OK. This answer is what lets IE create the control and script it without
        /// a prompt.
        /// </summary>
        int IObjectSafety.GetInterfaceSafetyOptions(ref System.Guid riid, out Int32 
                    pdwSupportedOptions, out Int32 pdwEnabledOptions)
        {
            // Both out parameters get the same combined value of 3, whatever riid is.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            return S_OK;
        }
        /// <summary>
        /// Accepts any requested option mask by returning S_OK without checking riid or the masks
        /// and without storing anything, so a later GetInterfaceSafetyOptions reports the same
        /// fixed flags.
        /// </summary>
        int IObjectSafety.SetInterfaceSafetyOptions(ref System.Guid riid, int 
                    dwOptionSetMask, int dwEnabledOptions)
        {
            return S_OK;
        }

        /* Authentication Methods */
        public string authenticate()
        {
            // Step one of sign-in: it gets a new frob from Flickr, keeps it in tempFrob, and
            // returns the URL where the user grants write permission for that frob.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret);
            this.tempFrob = myFlickr.AuthGetFrob();
            string url = myFlickr.AuthCalcUrl(this.tempFrob, AuthLevel.Write);
            return url;
        }

        /// <summary>
        /// Step two of sign-in, valid only after the user has approved the URL from authenticate:
        /// it exchanges the stored frob for a token and returns the token string. The other methods
        /// take that string as their auth or authToken argument. A FlickrException, for example
        /// when the frob was never approved, comes back as its text instead of a token.
        /// </summary>
        public string authenticate2()
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret);
            try{
                Auth auth = myFlickr.AuthGetToken(this.tempFrob);
                // The token is set only on this local client, which is dropped when the method
                // returns; callers keep the returned string themselves.
                myFlickr.AuthToken = auth.Token;
                return(auth.Token);        
            } catch (FlickrException ex){
                return(ex.ToString());
            }

        }

        /// <summary>
        /// Tests a token by making a real authenticated request, listing photosets. It returns
        /// "TRUE" if that succeeds, or the exception text otherwise, so callers should compare
        /// against "TRUE" and not just check for a non-empty string.
        /// </summary>
        public string isAuthenticated(string auth)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, auth);
            try
            {
                Photosets photoSets = myFlickr.PhotosetsGetList();
                return("TRUE");

            }
            catch (FlickrException ex)
            {
                return(ex.ToString());
            }
        }

        /* Photoset Methods */
        public string getPhotosetsPoplistId(string auth, string id)
        {
            // Builds a dropdown-style list of the user's photosets, with the set whose id matches
            // id marked. For example, with sets 11 and 22 and id "22" the output is
            // "11|NOTSELECTED|Trips|22|SELECTED|Pets". If no id matches, every set is NOTSELECTED.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, auth);
            string myOut = "";
            try
            {
                Photosets photoSets = myFlickr.PhotosetsGetList();
                Photoset[] pCollection = photoSets.PhotosetCollection;

                foreach (Photoset pset in pCollection)
                {
                    if (pset.PhotosetId == id)
                    {
                        // A '|' inside a title becomes '!', so each record keeps exactly three
                        // fields when the caller splits on '|'.
                        myOut += "|" + pset.PhotosetId + "|SELECTED|" + pset.Title.Replace('|', '!');
                    }
                    else
                    {
                        myOut += "|" + pset.PhotosetId + "|NOTSELECTED|" + pset.Title.Replace('|', '!');
                    }
                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            // Every record starts with '|', so only the one leading separator is removed and the
            // rest stay as field separators. After a FlickrException the exception text is
            // returned instead.
            return myOut.TrimStart('|');
        }


        /// <summary>
        /// Lists the user's photosets as repeating id, title and thumbnail URL fields. Each set
        /// triggers an extra PhotosGetInfo request through getPhotoThumbnailURL, so the cost grows
        /// with the number of sets.
        /// </summary>
        public string getPhotosets(string auth)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, auth);
            string myOut = "";
            try
            {
                Photosets photoSets = myFlickr.PhotosetsGetList();
                Photoset[] pCollection = photoSets.PhotosetCollection;

                foreach (Photoset pset in pCollection)
                {

                    // getPhotoThumbnailURL catches its own FlickrException, so a failed thumbnail
                    // lookup puts the error text in that set's URL field instead of failing the
                    // whole list.
                    myOut += "|" + pset.PhotosetId + "|" + pset.Title.Replace('|','!') + "|" + getPhotoThumbnailURL(auth,pset.PrimaryPhotoId); 
  
                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.TrimStart('|');
        }

        /// <summary>
        /// Lists the photos in one set. Each record is id, small URL and title, with '|' written
        /// both before and after it, so records are separated by "||". Two photos give
        /// "p1|u1|t1||p2|u2|t2" after trimming.
        /// </summary>
        public string getPhotosetPhotos(string photosetId, string authToken)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                Photo[] myPhotos = myFlickr.PhotosetsGetPhotos(photosetId);
                foreach (Photo photo in myPhotos)
                {
                    myOut += "|" + photo.PhotoId + "|" + photo.SmallUrl + "|" + photo.Title.Replace('|', '!') + "|";

                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            // Trim removes the outer separators at both ends, unlike the TrimStart used for
            // photoset lists, because these records also end with '|'.
            return myOut.Trim('|');
        }

        /// <summary>
        /// Returns the id of the photo that follows photoId in the set, wrapping from the last
        /// photo to the first. If photoId is not in the set, the first photo's id is returned. Only
        /// the id is returned, because photosets are fetched whole and not by page.
        /// </summary>
        public string getMyNextPhotosetPhoto(string authToken, string photoId, string photosetId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            // TestLogin runs before the try block, so a failure here is not turned into returned
            // text; the user id it gives is not used afterwards.
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.PhotosetsGetPhotos(photosetId);
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        // Example: with 5 photos and photoId at index 4, the test 4 < 4 fails and
                        // the code wraps to index 0.
                        if (i < (myPhotos.Length - 1))
                        {
                            return myPhotos[i + 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[0].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Mirror image of getMyNextPhotosetPhoto: it returns the previous photo's id, wrapping
        /// from the first photo to the last, and returns the first photo's id when photoId is not
        /// found.
        /// </summary>
        public string getMyPreviousPhotosetPhoto(string authToken, string photoId, string photosetId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.PhotosetsGetPhotos(photosetId);
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        // Example: with 5 photos and photoId at index 0, the result is the photo
                        // at index 4.
                        if (i == 0)
                        {
                            return myPhotos[myPhotos.Length - 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[i - 1].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* Tag Methods */
        public string getTagPhotos(string authToken, string tags, int page)
        {
            // Lists one page of photos matching tags, sorted with the most interesting first. Each
            // record is id, small URL, title and owner's real name. Each photo costs one extra
            // PeopleGetInfo request to get that name.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions();
                // Page size comes from the registry through getItemsPerPage, and the next/previous
                // methods use the same setting. Changing it between calls moves photos to
                // different page numbers.
                p.PerPage = this.getItemsPerPage();
                p.Page = page;
                // The tag string arrives URL-encoded from the page and is decoded before the
                // search, so "cats%2Cdogs" becomes "cats,dogs".
                p.Tags = System.Web.HttpUtility.UrlDecode(tags);
                p.SortOrder = PhotoSearchSortOrder.InterestingnessDesc;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                foreach (Photo photo in myPhotos)
                {
                    myOut += "|" + photo.PhotoId + "|" + photo.SmallUrl + "|" + photo.Title.Replace('|', '!') + "|" + myFlickr.PeopleGetInfo(photo.UserId).RealName.Replace('|', '!');

                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.Trim('|');
        }

        /// <summary>
        /// Returns "nextId|page" for the photo after photoId in the tag search and crosses page
        /// boundaries. Example with 25 per page: photoId at index 24 of page 2 fetches page 3 and
        /// returns its first id with "|3". If page 3 is empty it restarts at page 1 and returns
        /// "firstId|1".
        /// </summary>
        public string getTagNextPhoto(string authToken, string photoId, string tags, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions();
                p.PerPage = this.getItemsPerPage();
                p.Page = page;
                p.Tags = System.Web.HttpUtility.UrlDecode(tags);
                p.SortOrder = PhotoSearchSortOrder.InterestingnessDesc;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i < (myPhotos.Length - 1))
                        {
                            return myPhotos[i + 1].PhotoId + "|" + page;
                        }
                        else
                        {
                            // p still has the tags, size and sort order, so only the page number
                            // changes for the follow-up searches.
                            p.Page = page + 1;
                            myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                            if (myPhotos.Length > 0)
                            {
                                return myPhotos[0].PhotoId + "|" + (page + 1);
                            }
                            else
                            {
                                p.Page = 1;
                                myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                                return myPhotos[0].PhotoId + "|1";
                            }
                        }
                    }
                }
                // When photoId is not on the requested page, the first photo of that page is
                // returned with the same page number. An empty page gives an empty string.
                return myPhotos.Length > 0 ? myPhotos[0].PhotoId + "|" + page : myOut;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns "prevId|page" for the photo before photoId in the tag search. From the first
        /// photo of page 3 it fetches page 2 and returns that page's last id with "|2". On page 1
        /// there is no wrap: the first photo returns itself with "|1".
        /// </summary>
        public string getTagPreviousPhoto(string authToken, string photoId, string tags, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions();
                p.PerPage = this.getItemsPerPage();
                p.Page = page;
                p.Tags = System.Web.HttpUtility.UrlDecode(tags);
                p.SortOrder = PhotoSearchSortOrder.InterestingnessDesc;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i == 0)
                        {
                            if (page > 1)
                            {
                                p.Page = page - 1;
                                myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                                // The earlier page is assumed full, so its last photo comes just
                                // before the current page's first photo in the sort order.
                                return myPhotos[myPhotos.Length - 1].PhotoId + "|" + (page - 1);
                            }
                            else
                            {
                                return photoId + "|1";
                            }
                        }
                        else
                        {
                            return myPhotos[i - 1].PhotoId + "|" + page;
                        }
                    }
                }
                return myPhotos.Length > 0 ? myPhotos[0].PhotoId + "|" + page : myOut;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* User Methods */
        public string getUserPhotos(string authToken, string userId, int page)
        {
            // Same record format and page handling as getTagPhotos, but it searches one user's
            // photos, with the user id passed to the search-options constructor and no tag or sort
            // setting.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions(userId);
                p.PerPage = this.getItemsPerPage();
                p.Page = page;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                foreach (Photo photo in myPhotos)
                {
                    myOut += "|" + photo.PhotoId + "|" + photo.SmallUrl + "|" + photo.Title.Replace('|', '!') + "|" + myFlickr.PeopleGetInfo(photo.UserId).RealName.Replace('|', '!');

                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.Trim('|');
        }

        /// <summary>
        /// Paged "next" for a user's photos. Its "id|page" result and its rule of going past the
        /// last page back to page 1 match getTagNextPhoto.
        /// </summary>
        public string getUserNextPhoto(string authToken, string photoId, string userId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions(userId);
                p.PerPage = this.getItemsPerPage();
                p.Page = page;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i < (myPhotos.Length - 1))
                        {
                            return myPhotos[i + 1].PhotoId + "|" + page;
                        }
                        else
                        {
                            // Last photo of the page: it tries the next page, and if that page
                            // comes back empty it falls back to page 1 just below.
                            p.Page = page + 1;
                            myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                            if (myPhotos.Length > 0)
                            {
                                return myPhotos[0].PhotoId + "|" + (page + 1);
                            }
                            else
                            {
                                p.Page = 1;
                                myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                                return myPhotos[0].PhotoId + "|1";
                            }
                        }
                    }
                }
                return myPhotos.Length > 0 ? myPhotos[0].PhotoId + "|" + page : myOut;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Paged "previous" for a user's photos. It steps back one page from a page's first photo
        /// and stays on the first photo of page 1, like getTagPreviousPhoto.
        /// </summary>
        public string getUserPreviousPhoto(string authToken, string photoId, string userId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoSearchOptions p = new PhotoSearchOptions(userId);
                p.PerPage = this.getItemsPerPage();
                p.Page = page;

                Photo[] myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i == 0)
                        {
                            if (page > 1)
                            {
                                p.Page = page - 1;
                                myPhotos = myFlickr.PhotosSearch(p).PhotoCollection.ToPhotoArray();
                                return myPhotos[myPhotos.Length - 1].PhotoId + "|" + (page - 1);
                            }
                            else
                            {
                                return photoId + "|1";
                            }
                        }
                        else
                        {
                            return myPhotos[i - 1].PhotoId + "|" + page;
                        }
                    }
                }
                return myPhotos.Length > 0 ? myPhotos[0].PhotoId + "|" + page : myOut;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* My Photo Methods */
        public string getMyPhotos(string authToken, int page)
        {
            // TestLogin turns the token into the signed-in user's id, and the listing is then left
            // to getUserPhotos. Each call here makes one extra request before the search.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string userId = myFlickr.TestLogin().UserId;
            return(this.getUserPhotos(authToken,userId,page));
        }

        public string getMyNextPhoto(string authToken, string photoId, int page)
        {
            // Same token-to-user-id step as getMyPhotos, then it delegates to getUserNextPhoto, so
            // the result is "id|page".
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string userId = myFlickr.TestLogin().UserId;

            return (this.getUserNextPhoto(authToken, photoId, userId, page));
        }

        public string getMyPreviousPhoto(string authToken, string photoId, int page)
        {
            // Same token-to-user-id step, then it delegates to getUserPreviousPhoto, so the result
            // is "id|page".
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string userId = myFlickr.TestLogin().UserId;

            return (this.getUserPreviousPhoto(authToken, photoId, userId, page));
        }

        /* My Favorite Photo Methods */
        public string getFavoritePhotos(string authToken, int page)
        {
            // Lists one page of the signed-in user's favourites in the same four-field record
            // format as the search listings. The TestLogin result is not used.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                // Clears FlickrNet's response cache before the request, so the list shows
                // favourites just changed by addFavorite or removeFavorite and not an earlier
                // cached reply.
                FlickrNet.Flickr.FlushCache();
                Photo[] myPhotos = myFlickr.FavoritesGetList(this.getItemsPerPage(),page).PhotoCollection.ToPhotoArray();
                foreach (Photo photo in myPhotos)
                {
                    myOut += "|" + photo.PhotoId + "|" + photo.SmallUrl + "|" + photo.Title.Replace('|', '!') + "|" + myFlickr.PeopleGetInfo(photo.UserId).RealName.Replace('|', '!');

                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.Trim('|');
        }

        /// <summary>
        /// Returns only the id of the favourite after photoId, wrapping within the given page and
        /// never moving to another page. This differs from the tag and user versions, which return
        /// "id|page". No cache flush happens here.
        /// </summary>
        public string getMyNextFavoritePhoto(string authToken, string photoId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                // Uses the same page size and page number as getFavoritePhotos, so the positions
                // match the list the page is showing.
                Photo[] myPhotos = myFlickr.FavoritesGetList(this.getItemsPerPage(),page).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i < (myPhotos.Length - 1))
                        {
                            return myPhotos[i + 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[0].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns only the id of the favourite before photoId, wrapping from the first to the last
        /// photo of the same page. If photoId is not on the page, the first photo's id is returned.
        /// </summary>
        public string getMyPreviousFavoritePhoto(string authToken, string photoId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.FavoritesGetList(this.getItemsPerPage(),page).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i == 0)
                        {
                            return myPhotos[myPhotos.Length - 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[i - 1].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* My contact Methods */
        public string getMyContacts(string authToken)
        {
            // Lists the user's contacts as repeating user id, user name, buddy-icon URL and real
            // name fields. PeopleGetInfo is called twice per contact, once for the icon and once
            // for the name, so each contact costs two extra requests.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {

                Contact[] myContacts = myFlickr.ContactsGetList().ContactCollection;
                foreach (Contact contact in myContacts)
                {
                    // '|' in user names and real names becomes '!', which keeps four fields per
                    // contact.
                    myOut += "|" + contact.UserId + "|" + contact.UserName.Replace('|', '!') + "|" + myFlickr.PeopleGetInfo(contact.UserId).BuddyIconUrl + "|" + myFlickr.PeopleGetInfo(contact.UserId).RealName.Replace('|', '!');

                }

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.Trim('|');
        }

        /* Random photo from interesting photos */
        public string getRandomPhoto(string authToken)
        {
            // Picks one photo id at random from the default interestingness list and returns it,
            // or the exception text on a FlickrException.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret,authToken);
            string myOut = "";
            try
            {
                Photo[] myPhotos = myFlickr.InterestingnessGetList().PhotoCollection.ToPhotoArray();
                System.Random rnd = new Random();
                // Next(n) returns a value from 0 to n-1, so the index is always inside the array
                // when it has photos.
                int photoIndex = rnd.Next(myPhotos.Length);
                myOut += myPhotos[photoIndex].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* Interesting photo methods */
        public string getInterestingPhotos(string authToken, int page)
        {
            // Lists one page of interesting photos, requesting all extras, in the four-field
            // record format. The user id from TestLogin is not used.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.InterestingnessGetList(PhotoSearchExtras.All, this.getItemsPerPage(), page).PhotoCollection.ToPhotoArray();
                foreach (Photo photo in myPhotos)
                {
                    myOut += "|" + photo.PhotoId + "|" + photo.SmallUrl + "|" + photo.Title.Replace('|', '!') + "|" + myFlickr.PeopleGetInfo(photo.UserId).RealName.Replace('|', '!');

                }
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut.Trim('|');
        }

        /// <summary>
        /// Returns only the id of the interesting photo after photoId, wrapping within the given
        /// page, and the first id if photoId is missing. No page number is returned, so callers
        /// stay on the same page.
        /// </summary>
        public string getNextInterestingPhoto(string authToken, string photoId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.InterestingnessGetList(FlickrNet.PhotoSearchExtras.All, this.getItemsPerPage(),page).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i < (myPhotos.Length - 1))
                        {
                            return myPhotos[i + 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[0].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns only the id of the interesting photo before photoId, wrapping from the first
        /// photo to the last on the same page.
        /// </summary>
        public string getPreviousInterestingPhoto(string authToken, string photoId, int page)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            string userId = myFlickr.TestLogin().UserId;
            try
            {
                Photo[] myPhotos = myFlickr.InterestingnessGetList(FlickrNet.PhotoSearchExtras.All, this.getItemsPerPage(), page).PhotoCollection.ToPhotoArray();
                for (int i = 0; i < myPhotos.Length; i++)
                {
                    if (myPhotos[i].PhotoId == photoId)
                    {
                        if (i == 0)
                        {
                            return myPhotos[myPhotos.Length - 1].PhotoId;
                        }
                        else
                        {
                            return myPhotos[i - 1].PhotoId;
                        }
                    }
                }
                return myPhotos[0].PhotoId;
            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /* Photo Methods */
        public string getPhotoTitle(string authToken, string photoId)
        {
            // Each single-field getter below makes its own PhotosGetInfo request. Reading title,
            // URL, owner and date for one photo therefore costs one request per field.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.Title;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns the square thumbnail URL, or the exception text. getPhotosets depends on this to
        /// fill its thumbnail field.
        /// </summary>
        public string getPhotoThumbnailURL(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.SquareThumbnailUrl;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        public string getPhotoMediumURL(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.MediumUrl;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns the source URL of the last size in the returned list whose width is at most
        /// maxSize. If sizes are listed from smallest to largest, that is the largest one that
        /// fits. If none fits, the result is an empty string. Example: widths 75, 240, 500, 1024
        /// with maxSize 800 give the 500-pixel URL.
        /// </summary>
        public string getPhotoLargeURL (string authToken, string photoId, int maxSize)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                Size[] mySizes = myFlickr.PhotosGetSizes(photoId).SizeCollection;
                foreach (Size size in mySizes)
                {
                    // Only width is compared, so a tall image can be chosen even if its height is
                    // greater than maxSize.
                    if (size.Width <= maxSize)
                        myOut = size.Source;
                }

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        public string getPhotoDescription(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.Description;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        public string getPhotoUsername(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.Owner.UserName;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        public string getPhotoUserId(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.Owner.UserId;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }
        
        /// <summary>
        /// Adding the DateTime to a string calls its ToString, so the format follows the current
        /// culture of the process hosting the control.
        /// </summary>
        public string getPhotoDateTaken(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                myOut += myPhoto.Dates.TakenDate;

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }

        /// <summary>
        /// Returns "TRUE" only when Flickr reports the photo as a favourite of the token's user,
        /// with IsFavourite equal to 1. Otherwise it returns "FALSE", or the exception text on a
        /// FlickrException.
        /// </summary>
        public string PhotoIsFavorite(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "FALSE";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                if (myPhoto.IsFavourite == 1)
                    myOut = "TRUE";

            }
            catch (FlickrException ex)
            {
                myOut = ex.ToString();
            }
            return myOut;
        }
        /// <summary>
        /// Returns "TRUE" when the photo's location accuracy is not "None". Unlike the other
        /// getters, it catches every exception and returns "FALSE", so an error and a photo without
        /// a location look the same.
        /// </summary>
        public string PhotoIsGeocoded(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret,authToken);
            string myOut = "FALSE";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                // Compares the enum's name as text; a location whose accuracy prints as "None"
                // counts as not geocoded.
                if(myPhoto.Location.Accuracy.ToString() != "None")
                    myOut = "TRUE";

            }
            catch (Exception)
            {
                myOut = "FALSE";
            }
            return myOut;
        }

        /// <summary>
        /// Returns "longitude|latitude", in that order, for a geocoded photo, or "FALSE" if there
        /// is no location or anything fails. The numbers use current-culture ToString, so the
        /// decimal separator depends on the host's culture.
        /// </summary>
        public string getGeocode(string authToken, string photoId)
        {
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            string myOut = "FALSE";
            try
            {
                PhotoInfo myPhoto = myFlickr.PhotosGetInfo(photoId);
                if (myPhoto.Location.Accuracy.ToString() != "None")
                    myOut = myPhoto.Location.Longitude.ToString() + "|" + myPhoto.Location.Latitude.ToString();

            }
            catch (Exception)
            {
                myOut = "FALSE";
            }
            return myOut;
        }

        /* Favorites methods */
        public string addFavorite(string authToken, string photoId)
        {
            // Adds the photo to the user's favourites and returns "SUCCESS" or "FAILED" from the
            // client's boolean result. There is no try here, so an exception goes straight to the
            // calling script.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
            if (myFlickr.FavoritesAdd(photoId))
                return "SUCCESS";
            return "FAILED";
        }

        public string removeFavorite(string authToken, string photoId)
        {
            // Removes the photo from favourites, with the same "SUCCESS"/"FAILED" result and no
            // exception handling.
            Flickr myFlickr = new Flickr(ApiKey, SharedSecret,authToken);
            if (myFlickr.FavoritesRemove(photoId))
                return "SUCCESS";
            return "FAILED";
        }

        public string getLoggedInName(string authToken)
        {
            // Default result when TestLogin throws a FlickrException; otherwise the result is the
            // user name for the token.
            string loggedIn = "NOT LOGGED IN";
            try
            {
                Flickr myFlickr = new Flickr(ApiKey, SharedSecret, authToken);
                loggedIn = myFlickr.TestLogin().Username;
            }
            catch (FlickrException ex)
            {
                // The exception text is created but not used, so a failed token gives the default
                // "NOT LOGGED IN".
                ex.ToString();
            }
            return loggedIn;
        }

        /// <summary>
        /// Reads the stored token from the per-user settings subkey. It returns "FALSE" when the
        /// subkey or the AuthKey value is missing, so script should treat "FALSE" as "no saved
        /// token".
        /// </summary>
        public string getAuthKey()
        {
            string myout = "FALSE";
            // Name of the subkey to search for


            string Subkey = "SOFTWARE\\Obvibex\\FlickrMCE";

            // The key is opened read-only, and the using block closes it. OpenSubKey returns null
            // when the subkey does not exist, which the next check handles.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey))
            {
                if (key != null)
                    myout = (string)key.GetValue("AuthKey", "FALSE");

            }

            return myout;

        }

        /// <summary>
        /// Returns the page size used by every paged listing and navigation call. The default is
        /// 25, and it is written back to the registry when it is missing. Any failure is logged and
        /// the method still returns 25.
        /// </summary>
        public int getItemsPerPage()
        {
            int myOut = 25;
            try
            {
                string Subkey = "SOFTWARE\\Obvibex\\FlickrMCE";

                // Opened writable so a missing ItemsPerPage value can be filled in at once; each
                // paged call reads the registry again here.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey, true))
                {
                    if (key != null)
                    {
                        Object o = key.GetValue("ItemsPerPage");
                        if (o == null)
                        {
                            myOut = 25;
                            key.SetValue("ItemsPerPage", myOut);
                        }
                        else
                            myOut = (int)o;

                    }
                    else
                    {
                        myOut = 25;
                        // The settings subkey does not exist yet: it is created with the default
                        // page size, and an event-log entry records that the setting was missing.
                        RegistryKey rKey = Registry.CurrentUser.CreateSubKey(Subkey);
                        rKey.SetValue("ItemsPerPage", myOut);
                        rKey.Close();
                        System.Diagnostics.EventLog.WriteEntry("FlickrMCE", "items not found");

                    }
                }
            }
            catch (Exception ex)
            {
                // The logging call has its own try, so an event-log failure is swallowed and
                // cannot replace the page-size result.
                try { System.Diagnostics.EventLog.WriteEntry("FlickrMCE", "items err" + ex.StackTrace); }
                catch (Exception) { }
            }
            return myOut;

        }

        /// <summary>
        /// Saves the token as the AuthKey value, creating the parent and settings subkeys first if
        /// the settings subkey is missing. It returns "SUCCESS", or the exception text if any
        /// registry step throws.
        /// </summary>
        public string setAuthKey(string Value)
        {
            try
            {
                // Name of the subkey to search for
                string Subkey = "SOFTWARE\\Obvibex\\FlickrMCE";

                // Opened writable because SetValue on a key opened read-only would throw.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Subkey, true))
                {
                    if (key != null)
                        key.SetValue("AuthKey", Value);
                    else
                    {
                        // The parent key is created and closed first, then the settings subkey is
                        // created under it and the value is written. Both keys are closed so no
                        // registry handles stay open.
                        Subkey = "SOFTWARE\\Obvibex";
                        RegistryKey rKey = Registry.CurrentUser.CreateSubKey(Subkey);
                        rKey.Close();
                        Subkey = "SOFTWARE\\Obvibex\\FlickrMCE";
                        RegistryKey fKey = Registry.CurrentUser.CreateSubKey(Subkey);
                        fKey.SetValue("AuthKey", Value);
                        fKey.Close();

                    }
                }

                return "SUCCESS";

            }
            catch (Exception ex)
            {
                // Any exception, such as a registry access error, is returned as text instead of
                // "SUCCESS", so script should compare the result with "SUCCESS".
                return(ex.ToString());
            }

        }
    }

}
