/*
 * Carries whether a secondary user accepted the invitation to the site given by SiteId.
 */
using System;
namespace QuaraRia.Model
{
    public class DirectSiteInvitationResponse
    {
        public Guid SiteId { get; set; }
        public string SecondaryUserId { get; set; }
        public bool InvitationAccepted { get; set; }
    }
}
