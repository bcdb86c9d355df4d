/*
 * Describes a time zone choice by id, display name and zone string.
 */
using System;

namespace QuaraRia.Model
{
    public class Timezone
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string TimeZone { get; set; }
    }
}
