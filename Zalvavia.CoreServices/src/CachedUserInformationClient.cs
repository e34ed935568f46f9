/*
 * Adds caching around user, group and role lookups. The constructor wraps a UserInformationClient,
 * built from the injected HttpClient and logger, in a CachedUserInformation and passes it the
 * expiration read from options. Every property and Clear then delegate to that wrapper.
 * UserInformationCacheOptions supplies the expiration, either bound through IOptions or built by
 * Parse from an XML element.
 */
using System;
using System.Net.Http;
using Zalvavia.Caching;
using Zalvavia.UserInformation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Zalvavia.CoreServices
{
    public class CachedUserInformationClient : IUserInformation, IClearCache
    {
        public const string ServiceName = "CoreServices";
        private readonly CachedUserInformation _service;

        /// <summary>
        /// The logger is typed for UserInformationClient so it can be handed straight to the inner
        /// client, which uses it to log failed fetches.
        /// </summary>
        public CachedUserInformationClient(HttpClient client, IOptions<UserInformationCacheOptions> cacheOptions, ILogger<UserInformationClient> logger)
        {
            _service = new CachedUserInformation(new UserInformationClient(client, logger), cacheOptions.Value.Expiration);
        }

        public ISubjectCollection<User> Users => _service.Users;
        public ISubjectCollection<Group> Groups => _service.Groups;
        public ISubjectCollection<Role> Roles => _service.Roles;

        public void Clear()
        {
            _service.Clear();
        }
    }

    public class UserInformationCacheOptions
    {
        /// <summary>
        /// A missing Expiration child yields the ten-minute default. Otherwise its text goes
        /// through TimeSpan.Parse, so "00:05:00" gives five minutes and malformed text throws
        /// FormatException.
        /// </summary>
        public static UserInformationCacheOptions Parse(System.Xml.Linq.XElement xml)
        {
            var expiration = xml.Element("Expiration");
            if (expiration == null)
                return new UserInformationCacheOptions();
            return new UserInformationCacheOptions
            {
                Expiration = TimeSpan.Parse(expiration.Value)
            };
        }

        public TimeSpan Expiration { get; set; } = TimeSpan.FromMinutes(10);
    }
}
