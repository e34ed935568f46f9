using System;
using System.IO;
using System.Net;
using System.Xml;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// An Xml resolver that resolves configuration file system URIs. Allows for Xml inclusion across archives.
    /// </summary>
    public class ConfigXmlResolver : XmlResolver
    {
        /// <summary>
        /// Base URI.
        /// </summary>
        private readonly Uri _baseUri;

        /// <summary>
        /// The configuration file system.
        /// </summary>
        private readonly IConfigFileSystem _fileSystem;

        /// <summary>
        /// Optional stream decorator.
        /// </summary>
        private readonly Func<Stream, Stream> _streamDecorator;

        /// <summary>
        /// The URI scheme for configuration file systems.
        /// </summary>
        private const string UriScheme = "cfs";

        /// <summary>
        /// Credenetials are assumed to be null and this can't be changed.
        /// </summary>
        public override ICredentials Credentials
        {
            // Assigned credentials are ignored.
            set { }
        }

        /// <summary>
        /// Creates a new configuration file system XML resolver with the provided directory as a base path.
        /// </summary>
        /// <param name="basePath">The base path to resolve relative URIs against.</param>
        /// <param name="streamDecorator">Optional stream decorator which is applied to the opened stream before returning. Can for example be used to add a BOM to verify encoding.</param>
        public ConfigXmlResolver(IConfigFileSystem fileSystem, string basePath, Func<Stream, Stream> streamDecorator = null)
        {
            _fileSystem = fileSystem;
            // Relative includes resolve against this URI, so a trailing slash on basePath matters.
            // For example, "c.xml" against "a/b" gives "a/c.xml", but against "a/b/" it gives
            // "a/b/c.xml".
            _baseUri = new UriBuilder { Scheme = UriScheme, Path = basePath }.Uri;
            // The identity decorator lets GetEntity always apply the decorator.
            _streamDecorator = streamDecorator ?? (stream => stream);
        }

        /// <summary>
        /// Resolves relative URIs against the resolver's base URI when no base URI is given.
        /// </summary>
        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            // With no usable base URI, relative strings are resolved under the cfs base. Absolute
            // and empty strings are returned as they are.
            if (baseUri == null || (!baseUri.IsAbsoluteUri && baseUri.OriginalString.Length == 0))
            {
                var AbsoluteUri = new Uri(relativeUri, UriKind.RelativeOrAbsolute);
                if (!AbsoluteUri.IsAbsoluteUri && AbsoluteUri.OriginalString.Length > 0)
                {
                    AbsoluteUri = new Uri(_baseUri, relativeUri);
                }
                return AbsoluteUri;
            }

            return base.ResolveUri(baseUri, relativeUri);
        }

        /// <summary>
        /// Returns the entity specified by the absolute URI or null if if is not found or the type doesn't indicate Stream or object.
        /// </summary>
        /// <param name="absoluteUri">The absolute URI pointing to the desired entity.</param>
        /// <param name="role">Unused</param>
        /// <param name="ofObjectToReturn">The expected type, which should either be Stream or null.</param>
        /// <exception cref="XmlException">Thrown if the URI scheme is not recognized or the type is unexpected.</exception>
        /// <returns>The entity specified by the URI or null if it was not found.</returns>
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // Only URIs that resolve to the cfs scheme are served, so includes cannot reach files
            // outside the configuration file system.
            if (!absoluteUri.Scheme.Equals(UriScheme, StringComparison.OrdinalIgnoreCase))
            {
                throw new XmlException("Unsupported URI scheme " + absoluteUri.Scheme);
            }

            if (ofObjectToReturn != null && ofObjectToReturn != typeof(Stream) && ofObjectToReturn != typeof(object))
            {
                throw new XmlException("Unsupported xml class " + ofObjectToReturn.FullName);
            }

            // Open a file stream for the path in the URI and return it.
            // We need to trim off any slashes, normally only a single leading slash because a URL has to start with '/'
            // to avoid it being considered a relative url. ALl other slashes are considered folder separators and are
            // replaced with back slashes instead.
            return _streamDecorator(_fileSystem.OpenStream(Uri.UnescapeDataString(absoluteUri.AbsolutePath).Replace('/', '\\').TrimStart('\\')));
        }
    }
}
