/*
 * Carries the string Id of a link as event data.
 */
using System;

namespace Gotham_CustomControls
{
    public class WKLinkIdEventArgs : EventArgs
    {
        public string Id { get; private set; }
        public WKLinkIdEventArgs(string id)
        {
            Id = id;
        }

    }
}
