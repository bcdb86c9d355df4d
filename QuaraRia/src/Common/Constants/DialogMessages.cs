/*
 * Builds a catalogue of ready-made dialog descriptions. Each one is a DialogMessage whose Id,
 * localized title and detail text, optional image name, optional link, one or two button labels
 * and optional styling are fixed in an object initializer. Every entry is a get-only
 * auto-property, so its initializer runs once, when a DialogMessages instance is constructed, and
 * each later read returns that stored value. Localized text is read from LanguageResources at that
 * moment, so the resource getters are called once per instance rather than on every read. Callers
 * pick an entry by property and pass it on to be shown, and the Id is what tells one dialog's
 * answer apart from another's.
 */
using QuaraRia.Model;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Constants
{
    /// <summary>
    /// Not static: each new DialogMessages evaluates every initializer again and calls every
    /// LanguageResources getter again. If those getters return different text later, only instances
    /// built after the change carry it; an instance built earlier keeps the text it read.
    /// </summary>
    public class DialogMessages
    {
        #region Sign Out

        /// <summary>
        /// Sign-out confirmation. Button1 is labelled Cancel and Button2 carries the sign-out
        /// action, so a handler must treat Button2 as the confirming choice. It uses the same
        /// "gr_pop_error" image name as the failure entries, even though it asks a question.
        /// </summary>
        public DialogMessage SignOut { get; } = new DialogMessage
        {
            Id = EDialogMessageId.SignOut,
            Title = LanguageResources.SignOutTitle,
            Detail = LanguageResources.SignOutMessage,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.SignOut,
        };

        #endregion

        #region Login / Account Settings

        /// <summary>
        /// The only entry outside the appliance group that sets HasLink, LinkText and LinkValue
        /// together. LinkValue is a mailto: URI rather than a web address, so whatever opens the
        /// link must handle that scheme. There is a single OK button, so the only answer is
        /// dismissal.
        /// </summary>
        public DialogMessage AccountBlocked { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AccountBlocked,
            Title = LanguageResources.AccountBlocked,
            Detail = LanguageResources.AccountBlockedDetail,
            ImageSource = "gr_pop_error",

            LinkText = LanguageResources.ContactSupport,
            LinkValue = "mailto:support@heaterapp.example",
            HasLink = true,

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        #endregion

        #region Add Appliance

        /// <summary>
        /// Single-button notice about an over-long network name. The entry holds only text and an
        /// image; no length limit is stored here, so changing the allowed length does not touch
        /// this entry.
        /// </summary>
        public DialogMessage WiFiNameTooLong { get; } = new DialogMessage
        {
            Id = EDialogMessageId.WiFiNameTooLong,
            Title = LanguageResources.NetworkNameTooLong,
            Detail = LanguageResources.NetworkNameTooLongDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// Location-services prompt for the add-site flow. No ImageSource is set, so the image
        /// keeps whatever default DialogMessage has. Button1 declines for now, while Button2 leads
        /// to Settings and is bold with the "#FF4D3A83" color string. CloseWhenBackgroundIsClicked
        /// is set to false here, while most entries leave it at its default.
        /// </summary>
        public DialogMessage AddSite_EnableLocationServices { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_EnableLocationServices,
            Title = LanguageResources.EnableLocationServicesTitle,
            Detail = LanguageResources.EnableLocationServicesDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,

            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true,

            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// Same buttons, color, bold flag and background setting as AddSite_EnableLocationServices.
        /// Only the Id and the detail text differ, which lets a handler tell the add-appliance case
        /// from the add-site case. A restyle of one should be repeated on the other to keep them
        /// alike.
        /// </summary>
        public DialogMessage AddAppliance_EnableLocationServices { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_EnableLocationServices,
            Title = LanguageResources.EnableLocationServicesTitle,
            Detail = LanguageResources.EnableLocationServicesDetailAddAppliance,

            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,

            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true,

            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// The labels put the retry on Button1 ("no, try again") and carrying on on Button2 ("yes,
        /// continue"). A result of Button1 therefore means retrying, not cancelling. Like the other
        /// location entries it has no image and sets CloseWhenBackgroundIsClicked to false.
        /// </summary>
        public DialogMessage AddSite_UnableToGetLocation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_UnableToGetLocation,
            Title = LanguageResources.UnableToGetLocationTitle,
            Detail = LanguageResources.UnableToGetLocationDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.NoTryAgainUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesContinueUppercase,

            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// One of only two single-button entries that set CloseWhenBackgroundIsClicked to false;
        /// BLECantConnectToAppliance is the other. It also sets no ImageSource, unlike most
        /// one-button error entries, which use "gr_pop_error".
        /// </summary>
        public DialogMessage AddSite_CouldNotOpenLocationSettingsPage { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_CouldNotOpenLocationSettingsPage,
            Title = LanguageResources.UnableToOpenLocationSettingsTitle,
            Detail = LanguageResources.UnableToOpenLocationSettingsDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,

            CloseWhenBackgroundIsClicked = false
        };

        /// <summary>
        /// Confirms leaving the add-site process. Button1 is "No" and Button2 is "Yes", so Button2
        /// is the choice that abandons the process. This is the reverse of SignOut, where the first
        /// button is the one that backs out.
        /// </summary>
        public DialogMessage AddSite_ConfirmCancelAddProcess { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_ConfirmCancelAddProcess,
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureCancelAddSiteDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Neither button here just closes the dialog: Button1 discards and Button2 saves, so the
        /// handler has to act on both answers. Button2 uses the "#FF72246C" color string, which is
        /// shared with the move and overwrite confirmations below.
        /// </summary>
        public DialogMessage UnsavedChanges { get; } = new DialogMessage
        {
            Id = EDialogMessageId.UnsavedChanges,
            Title = LanguageResources.UnsavedChanges,
            Detail = LanguageResources.UnsavedChangesDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.DiscardChanges,

            Button2Visible = true,
            Button2Text = LanguageResources.SaveChanges,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Generic failure shape repeated by many entries below: Id, title, detail, the
        /// "gr_pop_error" image and one OK button, with no link. Renaming that image asset means
        /// editing each of these literals, because the name is not held in a shared constant.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredAddingSite { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_ErrorOccurredAddingSite,
            Title = LanguageResources.CouldNotAddSite,
            Detail = LanguageResources.SomethingWentWrongAddingSiteDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure notice for profile editing. It has the same single-button error shape, and only
        /// its Id and texts differ from the add-site failure above.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredEditingProfile { get; } = new DialogMessage
        {
            Id = EDialogMessageId.EditProfile_ErrorOccurredEditingProfile,
            Title = LanguageResources.CouldNotEditYourProfile,
            Detail = LanguageResources.SomethingWentWrongEditingYourProfile,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Single-button notice shown when no predefined zone is left to offer. It carries text
        /// only and no count, so the reason zones ran out is not part of the dialog.
        /// </summary>
        public DialogMessage AddZone_NoMorePredefindedZones { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddZone_NoMorePredefindedZones,
            Title = LanguageResources.NoPredefindedZonesAvaliableTitle,
            Detail = LanguageResources.NoPredefindedZonesAvaliableDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Rename-site failure. Its shape matches AddSite_ErrorOccurredAddingSite, so the Id is the
        /// only way a handler can separate a failed add from a failed rename.
        /// </summary>
        public DialogMessage AddSite_ErrorOccurredRenamingSite { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSite_ErrorOccurredRenamingSite,
            Title = LanguageResources.CouldNotRenameSite,
            Detail = LanguageResources.SomethingWentWrongRenamingSiteDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Error in the test-voice group for changes that could not be saved after a test. It has
        /// one OK button and the shared error image.
        /// </summary>
        public DialogMessage TestVoice_ErrorSavingChanges { get; } = new DialogMessage
        {
            Id = EDialogMessageId.TestVoice_ErrorSavingChanges,
            Title = LanguageResources.CouldNotSaveChangesAfterTest,
            Detail = LanguageResources.CountNotSaveChangesAfterTestDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Asks for unique site names within the test-voice flow. It has its own Id, separate from
        /// SiteNameAlreadyExists, so each case can be handled or logged on its own even though both
        /// deal with duplicate site names.
        /// </summary>
        public DialogMessage TestVoice_SiteNamesNotUnique { get; } = new DialogMessage
        {
            Id = EDialogMessageId.TestVoice_SiteNamesNotUnique,
            Title = LanguageResources.EnsureSiteNamesUnique,
            Detail = LanguageResources.EnsureSiteNamesUniqueDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        
        #endregion

        #region Schedule

        /// <summary>
        /// Failure to add a schedule. It uses the standard single OK button and the error image.
        /// </summary>
        public DialogMessage AddSchedule_ErrorOccurredAddingSchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSchedule_ErrorOccurredAddingSchedule,
            Title = LanguageResources.CouldNotAddSchedule,
            Detail = LanguageResources.SomethingWentWrongAddingScheduleDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Rejects a schedule period whose start time is already taken. The entry only reports the
        /// clash and carries no time value, so the detail text cannot name the clashing time.
        /// </summary>
        public DialogMessage AddSchedulePeriod_StartTimeAlreadyExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddSchedulePeriod_StartTimeAlreadyExists,
            Title = LanguageResources.StartTimeAlreadyExists,
            Detail = LanguageResources.StartTimeAlreadyExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Notice that the first period's start time cannot be edited. Like the other validation
        /// notices, it holds no rule itself and has only an OK button.
        /// </summary>
        public DialogMessage EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod { get; } = new DialogMessage
        {
            Id = EDialogMessageId.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod,
            Title = LanguageResources.CannotEditStartTimeOfFirstPeriod,
            Detail = LanguageResources.CannotEditStartTimeOfFirstPeriodDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// General cancel confirmation. Its title and No/Yes button texts are the same as
        /// AddSite_ConfirmCancelAddProcess, but the detail text and Id differ, so pick the entry
        /// that matches the flow being left. Button2 ("Yes") is the cancelling answer.
        /// </summary>
        public DialogMessage ConfirmCancel { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ConfirmCancel,
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureYouWantToCancel,

            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Destructive confirmation with no image. Button2 reads "yes, delete", is bold, and uses
        /// "#FFE4385C", the color string shared by the site, appliance and zone delete
        /// confirmations.
        /// </summary>
        public DialogMessage ConfirmDeleteSchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ConfirmDeleteSchedule,
            Title = LanguageResources.DeleteSchedule,
            Detail = LanguageResources.AreYouSureYouWantToDeleteTheSchedule,

            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        #endregion

        #region Add Appliance

        /// <summary>
        /// This "Add Appliance" region is the second with that name in the class, so that flow's
        /// entries are spread over two region headings. This one is a single-button error for a
        /// missing ID.
        /// </summary>
        public DialogMessage Add_NoID { get; } = new DialogMessage
        {
            Id = EDialogMessageId.Add_NoID,
            Title = LanguageResources.NoID,
            Detail = LanguageResources.NoIDDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Missing-PIN counterpart of Add_NoID, with the same shape and its own Id.
        /// </summary>
        public DialogMessage Add_NoPin { get; } = new DialogMessage
        {
            Id = EDialogMessageId.Add_NoPin,
            Title = LanguageResources.NoPin,
            Detail = LanguageResources.NoPinDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// First of four duplicate-name notices: site, schedule, appliance and zone. They share one
        /// shape and differ only in Id and texts, so a handler can route all four to the same
        /// one-button display.
        /// </summary>
        public DialogMessage SiteNameAlreadyExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.SiteNameAlreadyExists,
            Title = LanguageResources.SiteNameAlreadyExistsTitle,
            Detail = LanguageResources.SiteNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate schedule name. It has the same layout as SiteNameAlreadyExists.
        /// </summary>
        public DialogMessage ScheduleNameAlreadyExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ScheduleNameAlreadyExists,
            Title = LanguageResources.ScheduleNameAlreadyExistsTitle,
            Detail = LanguageResources.ScheduleNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate appliance name. It has the same layout as the other duplicate-name notices.
        /// </summary>
        public DialogMessage ApplianceNameAlreadyExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ApplianceNameAlreadyExists,
            Title = LanguageResources.ApplianceNameAlreadyExistsTitle,
            Detail = LanguageResources.ApplianceNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Duplicate zone name. Unlike the other three duplicate-name Ids, its Id carries the
        /// AddZone_ prefix.
        /// </summary>
        public DialogMessage AddZone_ZoneNameAlreadyExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddZone_ZoneNameAlreadyExists,
            Title = LanguageResources.ZoneNameAlreadyExistsTitle,
            Detail = LanguageResources.ZoneNameAlreadyExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to add a zone. It has one OK button and the error image.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredAddingZone { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddZone_ErrorOccurredAddingZone,
            Title = LanguageResources.CouldNotAddZone,
            Detail = LanguageResources.CouldNotAddZoneDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to rename a zone. It differs from AddZone_ErrorOccurredAddingZone only in its Id
        /// and texts.
        /// </summary>
        public DialogMessage AddZone_ErrorOccurredRenamingZone { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddZone_ErrorOccurredRenamingZone,
            Title = LanguageResources.CouldNotRenameZone,
            Detail = LanguageResources.CouldNotRenameZoneDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to transfer ownership. It has the standard error shape and no retry button, so
        /// any retry has to be offered somewhere else.
        /// </summary>
        public DialogMessage ErrorOccurredTransferringOwnership { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorOccurredTransferringOwnership,
            Title = LanguageResources.CouldNotTransferOwnership,
            Detail = LanguageResources.SomethingWentWrongTransferringOwnershipDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to send a user invitation. It is the general case among the AddUser_ entries
        /// that follow.
        /// </summary>
        public DialogMessage AddUser_ErrorOccurred { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddUser_ErrorOccurred,
            Title = LanguageResources.CouldNotInviteUser,
            Detail = LanguageResources.SomethingWentWrongInvitingUser,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Shown when the current user already has the access being requested. It is a
        /// single-button notice that uses the error image even though it is informational.
        /// </summary>
        public DialogMessage AddUser_YouAlreadyHaveAccess { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddUser_YouAlreadyHaveAccess,
            Title = LanguageResources.YouAlreadyHaveAccess,
            Detail = LanguageResources.YouAlreadyHaveAccessDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// An invitation for this user is already pending. Its own Id keeps it separate from the
        /// two already-has-access entries.
        /// </summary>
        public DialogMessage AddUser_InviteAlreadyPending { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddUser_InviteAlreadyPending,
            Title = LanguageResources.InviteAlreadyPending,
            Detail = LanguageResources.InviteAlreadyPendingDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// The other user already has access. This is separate from AddUser_YouAlreadyHaveAccess,
        /// which is about the current user.
        /// </summary>
        public DialogMessage AddUser_UserAlreadyHasAccess { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddUser_UserAlreadyHasAccess,
            Title = LanguageResources.UserAlreadyHasAccess,
            Detail = LanguageResources.UserAlreadyHasAccessDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Delete-user confirmation. It uses the error image, and its Delete button has no
        /// TextColor or IsBold setting, unlike the delete confirmations further down. Button1 is
        /// labelled Cancel and Button2 confirms the deletion.
        /// </summary>
        public DialogMessage DeleteUser { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteUser,
            Title = LanguageResources.Delete,
            Detail = LanguageResources.DeleteUserConfirmation,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,

            Button2Visible = true,
            Button2Text = LanguageResources.Delete
        };

        /// <summary>
        /// Failure to send a response to an invitation. It has one OK button.
        /// </summary>
        public DialogMessage CouldNotSendInviteResponse { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotSendInviteResponse,
            Title = LanguageResources.CouldNotSendInviteResponse,
            Detail = LanguageResources.SomethingWentWrongSendingInviteResponse,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Notice that the invitation no longer exists. It is distinct from the send-failure entry
        /// above, so the two outcomes can be handled differently.
        /// </summary>
        public DialogMessage InviteNoLongerExists { get; } = new DialogMessage
        {
            Id = EDialogMessageId.InviteNoLongerExists,
            Title = LanguageResources.InviteNoLongerExists,
            Detail = LanguageResources.InviteNoLongerExistsDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete notifications. It is the standard error shape.
        /// </summary>
        public DialogMessage CouldNotDeleteNotifications { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotDeleteNotifications,
            Title = LanguageResources.CouldNotDeleteNotifications,
            Detail = LanguageResources.SomethingWentWrongDeletingNotifications,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete a schedule. It is a single-button error.
        /// </summary>
        public DialogMessage CouldNotDeleteSchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotDeleteSchedule,
            Title = LanguageResources.CouldNotDeleteSchedule,
            Detail = LanguageResources.SomethingWentWrongDeletingSchedule,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to copy a schedule. It is a single-button error.
        /// </summary>
        public DialogMessage CouldNotCopySchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotCopySchedule,
            Title = LanguageResources.CouldNotCopySchedule,
            Detail = LanguageResources.SomethingWentWrongCopyingSchedule,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to update a schedule. It shares its title resource with
        /// CouldNotUpdateSchedule_DayMissingSchedule, which differs in Id and detail text.
        /// </summary>
        public DialogMessage CouldNotUpdateSchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotUpdateSchedule,
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingSchedule,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Invalid appliance ID, with a link whose LinkValue is a mailto: URI. Because HasLink is
        /// true, whatever displays the dialog is expected to show LinkText as a link next to the
        /// single OK button.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_InvaidApplianceID,
            Title = LanguageResources.InvalidID,
            Detail = LanguageResources.InvalidApplianceIDDetail,
            ImageSource = "gr_pop_error",

            HasLink = true,
            LinkText = LanguageResources.ContactSupport,
            LinkValue = "mailto:support@heaterapp.example",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// Carries the same Id value as AddAppliance_InvaidApplianceID, so a handler that branches
        /// on Id cannot tell the two apart and must compare other fields if it needs to. Its link
        /// text points to the app store instead of support.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID_WrongApp { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_InvaidApplianceID,
            Title = LanguageResources.InvalidID,
            Detail = LanguageResources.ItLooksLikeYouAreUsingTheWrongApp,
            ImageSource = "gr_pop_error",

            HasLink = true,
            LinkText = LanguageResources.OpenAppStore,

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// Uses the "gr_whatzone" image instead of the error image. Its single button is labelled
        /// to send the user to the appliance list, so the button means "go and check", not just
        /// "close".
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyInDifferentZone { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_ApplianceAreadyInDifferentZone,
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail,
            ImageSource = "gr_whatzone",

            Button1Visible = true,
            Button1Text = LanguageResources.CheckApplianceListUppercase
        };

        /// <summary>
        /// Uses the "gr_pop_hub" image. Its only button offers to add another appliance, so closing
        /// the dialog is meant to keep the add flow going rather than end it.
        /// </summary>
        public DialogMessage AddAppliance_ApplianceAreadyToDifferentSite { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_ApplianceAreadyToDifferentSite,
            Title = LanguageResources.ApplianceAlreadyAdded,
            Detail = LanguageResources.ApplianceAlreadyAddedDifferentSiteDetail,
            ImageSource = "gr_pop_hub",

            Button1Visible = true,
            Button1Text = LanguageResources.AddAnotherApplianceUppercase
        };

        /// <summary>
        /// Failure to add an appliance. It has the same title resource as
        /// AddApplicance_InvalidApplicanceIdEntered near the end of the class, but a different
        /// detail text and Id.
        /// </summary>
        public DialogMessage AddAppliance_ErrorOccurredAddingAppliance { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddAppliance_ErrorOccurredAddingAppliance,
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.CouldNotAddApplianceDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to rename an appliance. It is the standard single-button error.
        /// </summary>
        public DialogMessage ErrorOccurredRenamingAppliance { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorOccurredRenamingAppliance,
            Title = LanguageResources.CouldNotRenameAppliance,
            Detail = LanguageResources.SomethingWentWrongRenamingApplianceDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Camera-permission prompt with no image. Like the location prompts, Button1 means "not
        /// now" and Button2 (bold, "#FF4D3A83") leads to Settings, but it leaves
        /// CloseWhenBackgroundIsClicked at its default.
        /// </summary>
        public DialogMessage PleaseEnableCameraPermissions { get; } = new DialogMessage
        {
            Id = EDialogMessageId.PleaseEnableCameraPermissions,
            Title = LanguageResources.PermissionsRequiredTitle,
            Detail = LanguageResources.CameraPermissionsRequiredDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,

            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true
        };

        #region EddystoneBLE

        /// <summary>
        /// The Bluetooth entries use the "gr_pop_hub_error" image and share one title resource, so
        /// only the Id and detail text separate a general failure, a scan timeout, a scan-start
        /// failure and a connect failure.
        /// </summary>
        public DialogMessage ErrorBLE { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorBLE,
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEDetail,
            ImageSource = "gr_pop_hub_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Scan timeout. Its only button says "try again", so the single answer from this dialog
        /// means a retry rather than a plain acknowledgement.
        /// </summary>
        public DialogMessage ErrorBLETimeout { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorBLETimeout,
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEScanTimeout,
            ImageSource = "gr_pop_hub_error",

            Button1Visible = true,
            Button1Text = LanguageResources.TryAgainUppercase
        };

        /// <summary>
        /// Failure to start a scan. Like the timeout entry, its single button is a retry label.
        /// </summary>
        public DialogMessage ErrorBLEStartScanError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorBLEStartScanError,
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEStartScanError,
            ImageSource = "gr_pop_hub_error",

            Button1Visible = true,
            Button1Text = LanguageResources.TryAgainUppercase
        };

        /// <summary>
        /// Asks the user to turn on Bluetooth. It sets no image, unlike the other Bluetooth
        /// entries, and its one OK button gives no path to settings.
        /// </summary>
        public DialogMessage BLEPleaseEnableBluetooth { get; } = new DialogMessage
        {
            Id = EDialogMessageId.BLEPleaseEnableBluetooth,
            Title = LanguageResources.TurnOnYourBluetoothTitle,
            Detail = LanguageResources.TurnOnYourBluetoothDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Connect failure that also sets CloseWhenBackgroundIsClicked to false, so it is one of
        /// only two one-button entries with that setting. OK is its only button.
        /// </summary>
        public DialogMessage BLECantConnectToAppliance { get; } = new DialogMessage
        {
            Id = EDialogMessageId.BLECantConnectToAppliance,
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceDetail,
            ImageSource = "gr_pop_hub_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,

            CloseWhenBackgroundIsClicked = false

        };


        #endregion

        #endregion

        #region Delete

        /// <summary>
        /// Site-deletion confirmation with the "gr_adv" image. Button1 cancels and Button2 ("yes,
        /// delete") is bold with the destructive color string.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteSite_Confirmation,
            Title = LanguageResources.DeleteSiteTitle,
            Detail = LanguageResources.DeleteSiteDetail,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// A second site-deletion prompt. It has the same title, image and buttons as
        /// DeleteSite_Confirmation and differs only in detail text and Id, so a handler must use
        /// the Id to know which step was answered.
        /// </summary>
        public DialogMessage DeleteSite_Confirmation_Secondary { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteSite_Confirmation_Secondary,
            Title = LanguageResources.DeleteSiteTitle,
            Detail = LanguageResources.DeleteSiteDetailSecondary,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Appliance-deletion confirmation. It has the same button layout and destructive color as
        /// the site-deletion prompts.
        /// </summary>
        public DialogMessage DeleteAppliance_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteAppliance_Confirmation,
            Title = LanguageResources.DeleteApplianceTitle,
            Detail = LanguageResources.DeleteApplianceDetail,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesDeleteUppercase,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// The title is built by appending "?" to a resource string when the instance is built, so
        /// a resource text X becomes "X?". Both buttons take action: Button1 deletes the appliances
        /// and Button2 (bold, "#FF72246C") moves them to another zone.
        /// </summary>
        public DialogMessage DeleteAppliances_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteAppliances_Confirmation,
            Title = LanguageResources.MoveAppliances + "?",
            Detail = LanguageResources.DeletingAppliancesDetail,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.DeleteTheAppliances,

            Button2Visible = true,
            Button2Text = LanguageResources.MoveToAnotherZone,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Confirms copying over existing schedules. Button1 backs out and Button2 continues,
        /// styled with the non-destructive "#FF72246C" color rather than the delete color.
        /// </summary>
        public DialogMessage OverwriteSchedule_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.OverwriteSchedule_Confirmation,
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.ConfirmCopyScheduleToSchedules,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.NoCancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesContinueUppercase,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// Single-appliance form of DeleteAppliances_Confirmation. Its title is built the same way,
        /// by appending "?" to the singular resource, and its buttons are ordered the same: delete
        /// first, move second.
        /// </summary>
        public DialogMessage DeleteAppliancesSingle_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteAppliancesSingle_Confirmation,
            Title = LanguageResources.MoveAppliance + "?",
            Detail = LanguageResources.DeletingAppliancesSingleDetail,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.DeleteTheAppliance,

            Button2Visible = true,
            Button2Text = LanguageResources.MoveToAnotherZone,
            Button2TextColor = "#FF72246C",
            Button2IsBold = true
        };

        /// <summary>
        /// The Button2 label reuses the DeleteZone resource that also forms the title, so editing
        /// that resource changes both. Button1 uses the mixed-case Cancel, not the uppercase form
        /// used by the other delete confirmations.
        /// </summary>
        public DialogMessage DeleteZone_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteZone_Confirmation,
            Title = LanguageResources.DeleteZone,
            Detail = LanguageResources.DeleteZoneDetail,
            ImageSource = "gr_adv",

            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,

            Button2Visible = true,
            Button2Text = LanguageResources.DeleteZone,
            Button2TextColor = "#FFE4385C",
            Button2IsBold = true
        };

        /// <summary>
        /// Failure to delete a site. It is the standard single-button error.
        /// </summary>
        public DialogMessage DeleteSite_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteSite_Error,
            Title = LanguageResources.CouldNotDeleteSite,
            Detail = LanguageResources.DeleteSiteError,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete the account. It has one OK button and the error image.
        /// </summary>
        public DialogMessage DeleteAccount_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteAccount_Error,
            Title = LanguageResources.CouldNotDeleteAccount,
            Detail = LanguageResources.CouldNotDeleteAccountDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete a zone. Compare DeleteZoneButAppliancesMoved_Error, which reports a
        /// partly finished deletion.
        /// </summary>
        public DialogMessage DeleteZone_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteZone_Error,
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.DeleteZoneError,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete a user. It pairs with the DeleteUser confirmation above.
        /// </summary>
        public DialogMessage DeleteUser_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteUser_Error,
            Title = LanguageResources.CouldNotDeleteUser,
            Detail = LanguageResources.SomethingWentWrongDeletingUser,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Same title as DeleteZone_Error, but the detail text reports that the appliances were
        /// removed while the zone was not deleted. Its separate Id lets a handler refresh the
        /// appliance state even though the zone deletion failed.
        /// </summary>
        public DialogMessage DeleteZoneButAppliancesMoved_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteZoneButAppliancesMoved_Error,
            Title = LanguageResources.CouldNotDeleteZone,
            Detail = LanguageResources.AppliancesRemovedButZoneNotDeleted,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to delete an appliance. It is the last entry of the delete group.
        /// </summary>
        public DialogMessage DeleteAppliance_Error { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteAppliance_Error,
            Title = LanguageResources.CouldNotDeleteAppliance,
            Detail = LanguageResources.SomethingWentWrongDeletingAppliance,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        #endregion

        #region Hub Tab

        /// <summary>
        /// Hub-tab failures follow: temperature, schedules and zone changes, each a single OK
        /// button with the error image.
        /// </summary>
        public DialogMessage ChangeTemperatureError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ChangeTemperatureError,
            Title = LanguageResources.CouldNotUpdateTemperature,
            Detail = LanguageResources.SomethingWentWrongUpdatingTemperature,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to change one zone's schedule. ChangeScheduleForZonesError is the multi-zone
        /// form.
        /// </summary>
        public DialogMessage ChangeZoneScheduleError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ChangeZoneScheduleError,
            Title = LanguageResources.CouldNotChangeZoneSchedule,
            Detail = LanguageResources.SomethingWentWrongApplyingSchedule,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Multi-zone counterpart of ChangeZoneScheduleError, with its own Id and texts.
        /// </summary>
        public DialogMessage ChangeScheduleForZonesError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ChangeScheduleForZonesError,
            Title = LanguageResources.CouldNotChangeZonesSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingScheduleForZones,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to move one appliance to another zone. ChangeZoneForAppliancesError is the
        /// plural form.
        /// </summary>
        public DialogMessage ChangeApplianceZoneError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ChangeApplianceZoneError,
            Title = LanguageResources.CouldNotChangeApplianceZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliance,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Plural form of ChangeApplianceZoneError. Pick between them by how many appliances were
        /// being moved.
        /// </summary>
        public DialogMessage ChangeZoneForAppliancesError { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ChangeZoneForAppliancesError,
            Title = LanguageResources.CouldNotChangeAppliancesZone,
            Detail = LanguageResources.SomethingWentWrongUpdatingZoneForAppliances,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Notice that an override's end date must lie in the future. The entry holds no date rule
        /// or date value; it only reports the rejected input.
        /// </summary>
        public DialogMessage OverrideEndDateShouldBeInTheFuture { get; } = new DialogMessage
        {
            Id = EDialogMessageId.OverrideEndDateShouldBeInTheFuture,
            Title = LanguageResources.InvalidUntilDateTitle,
            Detail = LanguageResources.InvalidUntilDateDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Failure to apply override changes. It is the last entry of the hub group.
        /// </summary>
        public DialogMessage ErrorApplyingOverride { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorApplyingOverride,
            Title = LanguageResources.CouldNotApplyOverrideChanges,
            Detail = LanguageResources.CouldNotApplyOverrideChangesDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        #endregion

        #region Login

        /// <summary>
        /// General login failure. ErrorLoggingInNoSystemBrowser shares its title resource, so the
        /// Id and detail text are what separate the two.
        /// </summary>
        public DialogMessage ErrorLoggingIn { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorLoggingIn,
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.CouldNotLoginDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Login failure whose detail text refers to a missing browser with custom-tab support. It
        /// has the same title and single button as ErrorLoggingIn.
        /// </summary>
        public DialogMessage ErrorLoggingInNoSystemBrowser { get; } = new DialogMessage
        {
            Id = EDialogMessageId.ErrorLoggingInNoSystemBrowser,
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.BrowserWithCustomTabsMissing,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        #endregion

        #region Notifications Tab

        /// <summary>
        /// The notification entries use the image name "adv", while the delete confirmations above
        /// use "gr_adv". Renaming either asset means updating the matching spelling. Button2
        /// ("Yes") confirms deleting several notifications.
        /// </summary>
        public DialogMessage DeleteNotification_Multi_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteNotification_Multi_Confirmation,
            Title = LanguageResources.DeleteNotifications,
            Detail = LanguageResources.DeleteMultiNotifications,
            ImageSource = "adv",

            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Single-notification form of the entry above, with the same image, buttons and button
        /// order.
        /// </summary>
        public DialogMessage DeleteNotification_Single_Confirmation { get; } = new DialogMessage
        {
            Id = EDialogMessageId.DeleteNotification_Single_Confirmation,
            Title = LanguageResources.DeleteNotification,
            Detail = LanguageResources.DeleteSingleNotification,
            ImageSource = "adv",

            Button1Visible = true,
            Button1Text = LanguageResources.CancelUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };

        /// <summary>
        /// Informational entry with two answers: Button1 (OK) only closes, and Button2 goes to the
        /// sites list, styled bold with the "#FF4D3A83" color used for the Settings buttons.
        /// </summary>
        public DialogMessage SiteAccess_Granted { get; } = new DialogMessage
        {
            Id = EDialogMessageId.SiteAccess_Granted,
            Title = LanguageResources.SiteAccess,
            Detail = LanguageResources.SiteAccessGranted,
            ImageSource = "adv",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,

            Button2Visible = true,
            Button2Text = LanguageResources.GoToSites,
            Button2TextColor = "#FF4D3A83",
            Button2IsBold = true
        };

        #endregion

        #region Other

        /// <summary>
        /// Shown when a delete is requested with nothing selected. It is a single-button error that
        /// carries no selection count.
        /// </summary>
        public DialogMessage Notifications_NothingSelectedToDelete { get; } = new DialogMessage
        {
            Id = EDialogMessageId.Notifications_NothingSelectedToDelete,
            Title = LanguageResources.NoNotificationsSelected,
            Detail = LanguageResources.NoNotificationsSelectedDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Schedule-update failure whose detail says every day needs a schedule. It shares its
        /// title with CouldNotUpdateSchedule, and its separate Id marks the validation case.
        /// </summary>
        public DialogMessage CouldNotUpdateSchedule_DayMissingSchedule { get; } = new DialogMessage
        {
            Id = EDialogMessageId.CouldNotUpdateSchedule_DayMissingSchedule,
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.AllDaysMustHaveOneScheduleDetail,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Rejects an entered appliance ID. Its title is the same add-appliance failure title used
        /// by AddAppliance_ErrorOccurredAddingAppliance.
        /// </summary>
        public DialogMessage AddApplicance_InvalidApplicanceIdEntered { get; } = new DialogMessage
        {
            Id = EDialogMessageId.AddApplicance_InvalidApplicanceIdEntered,
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.PleaseEnterAValidApplianceId,
            ImageSource = "gr_pop_error",

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Wi-Fi network selection notice with no image and a single OK button. The entry carries
        /// no frequency value, so the detail text cannot name the frequency that was not supported.
        /// </summary>
        public DialogMessage UnsupportedWifiFrequency { get; } = new DialogMessage
        {
            Id = EDialogMessageId.UnsupportedWifiFrequency,
            Title = LanguageResources.CouldNotSelectWifiNetwork,
            Detail = LanguageResources.CouldNotSelectWifiNetworkDetail,

            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        #endregion
    }
}
