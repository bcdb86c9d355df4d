/*
 * Asks for ownership of the site SiteId to be transferred to the user ToUserId.
 */
using System;

namespace QuaraRia.Model
{
    public class TransferOwnershipRequest
    {
        public Guid SiteId { get; set; }
        public Guid ToUserId { get; set; }
    }
}
