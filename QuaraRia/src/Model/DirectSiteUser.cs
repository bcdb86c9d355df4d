/*
 * Describes a user's membership of a site and derives display text from the raw name and email
 * fields. Email is lower-cased on read, FullName falls back to the email when both names are
 * empty, and Initials falls back from the first name to the email and then to a question mark.
 */
using System;
namespace QuaraRia.Model
{
    public class DirectSiteUser
    {
        public Guid SiteId { get; set; }
        public string SiteName { get; set; }

        public string UserId { get; set; }
        private string _email;
        public string Email{
            get
            {
                try
                {
                    // The stored value keeps its original casing; only the getter lower-cases it,
                    // and a null email stays null.
                    return _email?.ToLower();
                }
                catch
                {
                    return string.Empty;
                }
            }
            set
            {
                _email = value;
            }
        }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string RoleName { get; set; }
        public bool IsPendingInvitation { get; set; }

        public string FullName
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(FirstName) && string.IsNullOrEmpty(LastName))
                    {
                        return Email?.Trim();
                    }
                    else
                    {
                        // With only one name set, a stray space remains; for example, FirstName
                        // "Ann" and a null LastName give "Ann ".
                        return $"{FirstName?.Trim()} {LastName?.Trim()}";
                    }
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        public string Initials {
            get 
            { 
                try 
                { 
                    if (!string.IsNullOrEmpty(FirstName)) 
                    { 
                        return FirstName?.Substring(0, 1).ToUpper(); 
                    } 
                    else if (!string.IsNullOrEmpty(Email)) 
                    { 
                        // Email is already lower-case here, so its first character is upper-cased
                        // again to form the initial.
                        return Email?.Substring(0, 1).ToUpper(); 
                    } 
                    else 
                    { 
                        return "?"; 
                    } 
                } 
                catch 
                { 
                    return "?";
                } 
            } 
        }
        public string RoleType { get; set; }
        public bool CanDelete { get; set; }
    }
}
