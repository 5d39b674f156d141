// Stand-in for the FlickrNet library and the Flickr service: the types that the service's answers come in,
// with the members that Obvibex.FlickrMCE reads.
using System;
using System.Collections.Generic;

namespace FlickrNet
{
    /// <summary>
    /// Only Write is named, unlike FlickrNet's AuthLevel, which also has None, Read and Delete.
    /// </summary>
    public enum AuthLevel { Write }

    /// <summary>
    /// Only two orders are named, where FlickrNet names each sort order the service offers, such as
    /// by date posted or taken.
    /// </summary>
    public enum PhotoSearchSortOrder { None, InterestingnessDesc }

    public enum PhotoSearchExtras { All }

    // Flickr's accuracy level of a place, 1 (world) to 16 (street); None when it has no level.
    public enum GeoAccuracy { None = 0 }

    public class FlickrException : Exception
    {
        public FlickrException(string message) : base(message) { }
    }

    public class Auth
    {
        public string Token;
    }

    public class User
    {
        public string UserId;
        public string Username;
    }

    public class Person
    {
        public string RealName;
        public string BuddyIconUrl;
    }

    public class Photosets
    {
        public Photoset[] PhotosetCollection;
    }

    public class Photoset
    {
        public string PhotosetId;
        public string Title;
        public string PrimaryPhotoId;
    }

    public class PhotoSearchOptions
    {
        public string UserId;
        public string Tags;
        public int PerPage;
        public int Page;
        public PhotoSearchSortOrder SortOrder;

        public PhotoSearchOptions() { }

        public PhotoSearchOptions(string userId)
        {
            UserId = userId;
        }
    }

    public class Photos
    {
        public PhotoCollection PhotoCollection;
    }

    public class PhotoCollection : List<Photo>
    {
        public PhotoCollection(IEnumerable<Photo> photos) : base(photos) { }

        public Photo[] ToPhotoArray()
        {
            return ToArray();
        }
    }

    public class Photo
    {
        public string PhotoId;
        public string SmallUrl;
        public string Title;
        public string UserId;
    }

    public class Contacts
    {
        public Contact[] ContactCollection;
    }

    public class Contact
    {
        public string UserId;
        public string UserName;
    }

    public class PhotoInfo
    {
        public string Title;
        public string Description;
        public string SquareThumbnailUrl;
        public string MediumUrl;
        public Owner Owner;
        public Dates Dates;
        public int IsFavourite;
        public Location Location;
    }

    public class Owner
    {
        public string UserId;
        public string UserName;
    }

    public class Dates
    {
        public DateTime TakenDate;
    }

    public class Location
    {
        public GeoAccuracy Accuracy;
        public double Latitude;
        public double Longitude;
    }

    public class Sizes
    {
        public Size[] SizeCollection;
    }

    public class Size
    {
        public int Width;
        public string Source;
    }
}
