using System;

namespace QuaraRia.Model
{
    /// <summary>
    /// An invitation of a user, by email address, to a site.
    /// </summary>
    public class DirectSiteInvitation
    {
        public string EmailAddress { get; set; }
        /// <summary>
        /// Plain data: the address is not checked here.
        /// </summary>
        public Guid SiteId { get; set; }
    }
}
