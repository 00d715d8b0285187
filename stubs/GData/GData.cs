// Stand-in for the Google Data contacts client (Google.GData.*), a sign-in service that is not
// served and no longer exists. An empty account or password fails as an authentication error;
// otherwise the contacts are the entries of a local Atom contacts feed, the file <account>.xml in
// the folder that the environment variable GDATA_CONTACTS_FOLDER names. No file means no contacts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Xml.Linq;
using Google.GData.Extensions;

namespace Google.GData.Client
{
    public class Service
    {
        protected string UserName { get; private set; }

        protected string Password { get; private set; }

        public void setUserCredentials(string username, string password)
        {
            this.UserName = username;
            this.Password = password;
        }
    }
}

namespace Google.GData.Extensions
{
    public class EMail
    {
        public string Address { get; set; }
    }
}

namespace Google.GData.Contacts
{
    public class ContactsService : Google.GData.Client.Service
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace GData = "http://schemas.google.com/g/2005";

        public ContactsService(string applicationName)
        {
        }

        /// <summary>
        /// The contacts of the signed-in account, at most query.NumberToRetrieve of them.
        /// </summary>
        public ContactsFeed Query(ContactsQuery query)
        {
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                throw new AuthenticationException("Invalid credentials");
            }

            ContactsFeed feed = new ContactsFeed();
            string folder = Environment.GetEnvironmentVariable("GDATA_CONTACTS_FOLDER");
            if (string.IsNullOrEmpty(folder) || !File.Exists(Path.Combine(folder, UserName + ".xml")))
            {
                return feed;
            }

            XDocument document = XDocument.Load(Path.Combine(folder, UserName + ".xml"));
            foreach (XElement entry in document.Descendants(Atom + "entry").Take(query.NumberToRetrieve))
            {
                ContactEntry contact = new ContactEntry();
                foreach (XElement email in entry.Elements(GData + "email").Where(e => e.Attribute("address") != null))
                {
                    contact.Emails.Add(new EMail { Address = (string)email.Attribute("address") });
                }

                feed.Entries.Add(contact);
            }

            return feed;
        }
    }

    public class ContactsQuery
    {
        public ContactsQuery(string uri)
        {
        }

        public int NumberToRetrieve { get; set; }

        public static string CreateContactsUri(string user)
        {
            return "contacts/" + user + "/full";
        }
    }

    public class ContactsFeed
    {
        private readonly IList<ContactEntry> entries = new List<ContactEntry>();

        public IList<ContactEntry> Entries
        {
            get { return entries; }
        }
    }

    public class ContactEntry
    {
        private readonly IList<EMail> emails = new List<EMail>();

        public IList<EMail> Emails
        {
            get { return emails; }
        }
    }
}
