/*
 * Client-side types for an OData data service: a DataServiceContext bound to a service root, plus
 * the Yelp entry (message, date, User) and its User author.
 */
using System;
using System.Data.Services.Client;

namespace Yelper.API
{
    public class YelperEntities : DataServiceContext
    {
        public YelperEntities(Uri serviceRoot) : base(serviceRoot) {
        }
    }

    public class Yelp
    {
        public string Message { get; set; }
        public DateTime YelpDate { get; set; }
        public User User { get; set; }
    }

    public class User
    {
        public string Username { get; set; }
        public string ProfileImage { get; set; }
    }
}
