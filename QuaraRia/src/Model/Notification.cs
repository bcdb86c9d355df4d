/*
 * Represents a notification for the user and derives the values a list shows from its type fields.
 * IsRead and IsSelected raise PropertyChanged so bound views update; the other properties do not.
 * NType and NSubtype decide whether the notification counts as a system message, which text the
 * list shows, and which NotificationType it maps to.
 */
using System;
using System.ComponentModel;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace QuaraRia.Model
{
    public class Notification : INotifyPropertyChanged
    {
        public string Id { get; set; }
        public string RecipientId { get; set; }
        public string SenderId { get; set; }

        [JsonConverter(typeof(NullToDefaultConverter<System.Guid>))]
        public Guid SiteId { get; set; }
        public DateTime CreatedOn { get; set; }
        public string NType { get; set; }
        public string NSubtype { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string SenderFirstName { get; set; }
        public string SenderLastName { get; set; }

        private bool _isRead;
        public bool IsRead
        {
            get
            {
                return _isRead;
            }

            set
            {
                _isRead = value;
                NotifyPropertyChanged("IsRead");
            }
        }
        public string NotificationDateToDisplay
        {
			get
			{
                // CreatedOn is converted to the device's local time before formatting, and a
                // DateTime of Unspecified kind is treated as UTC by ToLocalTime.
                var dateToUse = CreatedOn.ToLocalTime();
                return dateToUse.ToLongDateString();
			}
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Only IsRead and IsSelected call this, and they raise the event even when the value
            // is unchanged.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Initial
        {
            get
            {
                // A null or empty sender first name gives "?".
                if (!string.IsNullOrEmpty(SenderFirstName))
                {
                    return SenderFirstName.Substring(0, 1).ToUpper();
                }
                else
                {
                    return "?";
                }
            }
        }

        public bool IsSystem
        {
            get
            {
				switch (NType)
				{
					case "UserInvitation":
						// Invitations and invitation responses count as system messages only when
						// they carry no sender first name; every other NType is always a system
						// message.
						return string.IsNullOrEmpty(SenderFirstName);
					case "UserInvitationResponse":
                        return string.IsNullOrEmpty(SenderFirstName);
					default:
                        return true;
				}            
            }
        }

        public string ListDisplayedText
        {
            get
            {
				switch (NSubtype)
				{
					case "ForgetMe":
                    case "ForgetMeError":
						// The two forget-me subtypes show their Title, and every other subtype,
						// including null, shows Content.
						return Title;
					default:
						return Content;
				}
            }
        }

		public NotificationType NotificationType 
		{ 
			get
			{
				switch (NType)
				{
					case "UserInvitation":
						// Any UserInvitation subtype other than SiteAccessInvitation, including
						// null, maps to HubInvitation.
						if (NSubtype == "SiteAccessInvitation")
						{
							return NotificationType.SiteInvitation;
						} else
						{
							return NotificationType.HubInvitation;
						}

					case "UserInvitationResponse":
						return NotificationType.UserInvitationResponse;
					default:
						return NotificationType.General;
				}
			}
		}

    }
}
