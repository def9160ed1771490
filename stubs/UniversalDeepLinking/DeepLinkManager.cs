// Stand-in for ImaginationOverflow.UniversalDeepLinking's DeepLinkManager and LinkActivation. A desktop program
// is started by its deep link: the first start argument that is an absolute URI with a scheme (scheme://...) is
// the link. It is kept and handed to each handler that subscribes to LinkActivated, as the library does for a
// link that arrived before anyone listened.
using System;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public class LinkActivation
    {
        public LinkActivation(string uri)
        {
            Uri = uri;
            int query = uri.IndexOf('?');
            RawQueryString = query < 0 ? string.Empty : uri.Substring(query + 1);
        }

        /// <summary>The whole link.</summary>
        public string Uri { get; private set; }

        /// <summary>The link's text after '?', undecoded; empty when it has none.</summary>
        public string RawQueryString { get; private set; }
    }

    public class DeepLinkManager
    {
        private static DeepLinkManager instance;
        private readonly LinkActivation startLink;

        private DeepLinkManager(string[] args)
        {
            foreach (string arg in args) {
                Uri uri;
                if (arg.Contains("://") && System.Uri.TryCreate(arg, UriKind.Absolute, out uri)) {
                    startLink = new LinkActivation(arg);
                    break;
                }
            }
        }

        public static DeepLinkManager Instance
        {
            get { return instance ?? (instance = new DeepLinkManager(Environment.GetCommandLineArgs())); }
        }

        public event Action<LinkActivation> LinkActivated
        {
            add
            {
                if (startLink != null) {
                    value(startLink);
                }
            }
            // Nothing is delivered after the start, so there is no list to leave.
            remove { }
        }
    }
}
