/*
 * Drives the app end to end as text commands to a phone session, with an ApiServer alive for each
 * test's whole body, covering adding an appliance and its input errors, switching its Wi-Fi to a
 * static address and back, renaming, moving between zones, removing and viewing details. Every
 * test builds its state from sign-in: StartAddingAppliance creates the site and reaches the verify
 * page, AddAppliance carries on through scan, naming, Bluetooth and Wi-Fi into zones, and OpenZone
 * returns to the refreshed overview. Assertions search the screen text each Send returns, and
 * WaitFor polls in one-second waits while Bluetooth work runs between actions. The xUnit Phone
 * collection keeps these tests from running in parallel with others in that collection.
 */
using System;
using System.Linq;
using QuaraRia.Tests.Phone;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// The appliance jobs through the phone: adding an appliance (QR code, name, Wi-Fi over Bluetooth, zone), changing
    /// its Wi-Fi, renaming, moving, removing it and viewing its details. The appliance is the world's first heat pump
    /// (QR code 001122334455,4821); its Wi-Fi is the world's HomeNetwork.
    /// </summary>
    [Collection("Phone")]
    public class ApplianceJobTests
    {
        #region Jobs

        /// <summary>
        /// With a single zone, AddAppliance creates Living Room and puts the appliance in it; the
        /// success page must name that zone, and after a server refresh the zone must list the
        /// appliance's row under the name typed during adding.
        /// </summary>
        [Fact]
        public void AddingAnApplianceByItsQrCodeSetsItsWifiAndPutsItInTheChosenZone()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                var screen = AddAppliance(phone, "Living Room");
                Assert.Contains("label: APPLIANCE ADDED", screen);
                Assert.Contains("label: Living Room", screen);

                screen = OpenZone(phone, "Living Room");
                // Assert.True with phone.Log as its message, so a failure prints the whole session
                // log instead of just the missing text.
                Assert.True(screen.Contains("row: Lounge heater | QuaraRia HP 8kW"), phone.Log);
            }
        }

        /// <summary>
        /// Walks the checks in the order the pages make them: empty ID, then empty PIN, badly
        /// formed ID, wrong PIN, Bluetooth off, a bad DNS address and finally a wrong Wi-Fi
        /// password, dismissing each dialog before the next step.
        /// </summary>
        [Fact]
        public void AWrongIdOrPinBluetoothOffAWrongDnsServerAndAWrongWifiPasswordEachShowTheirError()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                StartAddingAppliance(phone);
                // Manual entry with both fields empty reports the missing ID first, so the PIN
                // check is only reached once an ID is typed.
                phone.Send("tap btnManualEntry");
                Assert.Contains("label #lblDialogTitle: No ID", phone.Send("tap btnNext"));
                phone.Send("tap OK");
                phone.Send("type txtApplianceId 001122334455");
                Assert.Contains("label #lblDialogTitle: No PIN", phone.Send("tap btnNext"));
                phone.Send("tap OK");
                phone.Send("type txtPin 1111");
                // A badly formed ID is rejected with a message in the dialog body, not a dialog
                // title, before any server check.
                phone.Send("type txtApplianceId QR0001");
                Assert.Contains("label #lblDialogMessage: Please enter a valid appliance ID.", phone.Send("tap btnNext"));
                phone.Send("tap OK");
                // A well-formed ID with the PIN 1111 is refused as Invalid ID; only the PIN 4821
                // typed next lets the flow continue.
                phone.Send("type txtApplianceId 001122334455");
                Assert.Contains("label #lblDialogTitle: Invalid ID", phone.Send("tap btnNext"));
                phone.Send("tap OK");

                phone.Send("type txtPin 4821");
                phone.Send("tap btnNext");
                phone.Send("type txtApplianceName Lounge heater");
                phone.Send("tap btnNext");
                // Bluetooth is turned off only after naming, so the prompt comes from step 1 of
                // the Bluetooth connection.
                phone.Send("bluetooth off");
                Assert.Contains("label: Turn on Bluetooth", phone.Send("tap btnStep1Next"));
                phone.Send("tap OK");

                phone.Send("bluetooth on");
                phone.Send("tap btnStep1Next");
                WaitFor(phone, "page: WifiList");
                phone.Send("tap Enter network name manually");
                // 300 is beyond the 0 to 255 range of an IPv4 octet, so Next keeps the advanced
                // page and shows the address hint instead of going on.
                Send(phone, "type txtSSID HomeNetwork", "tap btnStaticIP", "type txtDnsServer2 300.1.1.1");
                var advanced = phone.Send("tap btnNext");
                Assert.Contains("label: Enter an IP address such as 192.168.1.10.", advanced);
                Assert.Contains("page: AddApplianceAdvanced", advanced);
                phone.Send("tap btnBack");

                phone.Send("tap HomeNetwork");
                phone.Send("type entDialog wrong-password");
                phone.Send("tap Connect");
                // The wrong password only fails once the appliance has tried to join, so this
                // waits up to 60 s instead of the default 20.
                var screen = WaitFor(phone, "label #lblDialogTitle: Can't connect to appliance", 60);
                Assert.Contains("Please check it is switched on and try again.", screen);
            }
        }

        /// <summary>
        /// Reads the Wi-Fi settings back from the appliance over Bluetooth after each write, so the
        /// assertions check what it stored, not what the form last held.
        /// </summary>
        [Fact]
        public void ChangingTheWifiToAStaticIpWritesItAndTheApplianceReadsItBack()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                AddApplianceAndOpenItsZone(phone);
                var screen = ReadWifi(phone);
                Assert.Contains("label #lblSSID: HomeNetwork", screen);
                Assert.Contains("label #lblStaticIP: Auto", screen);

                // Static IP, subnet, gateway and first DNS are typed before Next; the password
                // dialog that follows reconnects the appliance with them.
                phone.Send("tap btnStaticIP");
                phone.Send("type txtStaticIP 192.168.1.50");
                phone.Send("type txtStaticIPSubnet 255.255.255.0");
                phone.Send("type txtStaticIPGateway 192.168.1.1");
                phone.Send("type txtDnsServer1 192.168.1.1");
                phone.Send("tap btnNext");
                phone.Send("type entDialog heatpump123");
                phone.Send("tap Connect");
                // Reconnection ends on the zone overview; 40 s allows for the Bluetooth write and
                // the appliance rejoining.
                WaitFor(phone, "page: ZoneOverviewPage", 40);

                screen = ReadWifi(phone);
                Assert.Contains("label #lblStaticIP: Static IP", screen);
                screen = phone.Send("tap btnStaticIP");
                Assert.Contains("entry #txtStaticIP: \"192.168.1.50\"", screen);
                Assert.Contains("entry #txtStaticIPGateway: \"192.168.1.1\"", screen);

                // The first three type commands carry no text after the field name and only DNS
                // gets a new value; the read-back still reports Static IP with the first DNS now
                // 9.9.9.9.
                Send(phone, "type txtStaticIP", "type txtStaticIPSubnet", "type txtStaticIPGateway", "type txtDnsServer1 9.9.9.9", "tap btnNext", "type entDialog heatpump123", "tap Connect");
                WaitFor(phone, "page: ZoneOverviewPage", 40);
                Assert.Contains("label #lblStaticIP: Static IP", ReadWifi(phone));
                Assert.Contains("entry #txtDnsServer1: \"9.9.9.9\"", phone.Send("tap btnStaticIP"));
            }
        }

        [Fact]
        public void RenamingAnApplianceNeedsANameAndTheServerKeepsTheNewOne()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                AddApplianceAndOpenItsZone(phone);
                phone.Send("tap btnApplianceOptions");
                phone.Send("tap Rename");
                // Saving with an empty custom name keeps the rename page open rather than
                // returning to the zone.
                phone.Send("type Enter a custom name");
                Assert.Contains("page: RenameAppliance", phone.Send("tap Save changes"));

                phone.Send("type Enter a custom name Sofa heater");
                Assert.Contains("row: Sofa heater | QuaraRia HP 8kW", phone.Send("tap Save changes"));
                // Refresh reloads the zone, so the new name showing again means it was kept beyond
                // the local list.
                Assert.Contains("row: Sofa heater | QuaraRia HP 8kW", phone.Send("tap btnRefresh"));
            }
        }

        [Fact]
        public void MovingAnApplianceAloneOrFromTheZoneSettingsPutsItInTheChosenZone()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                // Zones are created in the order given and the appliance goes into the last, so it
                // starts in Living Room with Kitchen empty.
                AddAppliance(phone, "Kitchen", "Living Room");
                OpenZone(phone, "Living Room");
                phone.Send("tap btnApplianceOptions");
                phone.Send("tap Move to another zone");
                Assert.Contains("label: Your product has been moved to Kitchen.", phone.Send("tap Kitchen"));
                phone.Send("tap DONE");
                // After the move the refreshed Living Room must no longer hold the appliance.
                Assert.DoesNotContain("row: Lounge heater", phone.Send("tap btnRefresh"));

                phone.Send("tap btnBack");
                Assert.Contains("row: Lounge heater | QuaraRia HP 8kW", phone.Send("tap Kitchen"));
                // The second route moves it back from Kitchen's zone settings by selecting it and
                // choosing the target zone.
                phone.Send("tap btnZoneSettings");
                phone.Send("tap btnMoveAppliances");
                phone.Send("tap Lounge heater");
                phone.Send("tap Select");
                Assert.Contains("label: Your product has been moved to Living Room.", phone.Send("tap Living Room"));

                phone.Send("tap DONE");
                // Two backs leave the zone settings and Kitchen, returning to the site overview
                // where Living Room can be opened.
                phone.Send("tap btnBack");
                phone.Send("tap btnBack");
                Assert.Contains("row: Lounge heater | QuaraRia HP 8kW", phone.Send("tap Living Room"));
            }
        }

        [Fact]
        public void RemovingAnApplianceAsksFirstAndTheServerFreesIt()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                AddApplianceAndOpenItsZone(phone);
                phone.Send("tap btnApplianceOptions");
                phone.Send("tap Delete from site");
                // Cancelling the confirmation must leave the row in place.
                Assert.Contains("row: Lounge heater", phone.Send("tap CANCEL"));

                phone.Send("tap btnApplianceOptions");
                phone.Send("tap Delete from site");
                // Only the YES, DELETE confirmation removes it; the refresh then checks the server
                // no longer has it in the zone.
                Assert.DoesNotContain("row: Lounge heater", phone.Send("tap YES, DELETE"));
                Assert.DoesNotContain("row: Lounge heater", phone.Send("tap btnRefresh"));

                // Free again: its QR code passes the verification and leads on to naming it.
                phone.Send("tap btnZoneSettings");
                phone.Send("tap btnAddAppliance");
                phone.Send("tap btnScanQRCode");
                Assert.Contains("page: AddApplianceName", phone.Send("tap btnNext"));
            }
        }

        [Fact]
        public void TheDetailsShowTheAppliancesIdFirmwareAndSerialNumber()
        {
            using (new ApiServer())
            using (var phone = new PhoneSession())
            {
                AddApplianceAndOpenItsZone(phone);
                phone.Send("tap btnApplianceOptions");
                var screen = phone.Send("tap Appliance details");
                Assert.Contains("page: ApplianceDetailsPage", screen);
                // The details page must show the ID used during adding alongside the firmware
                // version and serial number reported for this appliance.
                Assert.Contains("label: 001122334455", screen);
                Assert.Contains("label: 2.4.1", screen);
                Assert.Contains("label: SN-0001-2345", screen);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Signs in, adds the site Home and opens the verify page of adding a product.
        /// </summary>
        private static void StartAddingAppliance(PhoneSession phone)
        {
            // Commands are sent in order with their screens unchecked, so a step landing on an
            // unexpected page only shows in later assertions.
            phone.SignIn();
            Send(phone, "tap btnAddSite", "tap SKIP", "type txtSiteName Home", "tap Create site", "tap DONE");
            Send(phone, "tap btnAddZoneOrProduct", "tap Heater", "tap SKIP");
        }

        /// <summary>
        /// The path of adding an appliance: the QR code, the name Lounge heater, Bluetooth, the HomeNetwork Wi-Fi; then
        /// the given zones are added and the appliance goes into the last. Returns the success page.
        /// </summary>
        private static string AddAppliance(PhoneSession phone, params string[] zones)
        {
            StartAddingAppliance(phone);
            // No ID or PIN is typed: scanning fills them, so Next moves from the verify page on to
            // naming.
            Send(phone, "tap btnScanQRCode", "tap btnNext", "type txtApplianceName Lounge heater", "tap btnNext", "tap btnStep1Next");
            WaitFor(phone, "page: WifiList");
            Send(phone, "tap HomeNetwork", "type entDialog heatpump123", "tap Connect");
            // Joining the home Wi-Fi runs over Bluetooth and ends on the zone choice page, given
            // up to 40 s.
            WaitFor(phone, "page: AddApplianceToZone", 40);
            // Each zone is added through the picker; for ("Kitchen", "Living Room") Kitchen is
            // created first, then Living Room, and Living Room is tapped as the destination.
            foreach (var zone in zones)
            {
                phone.Send("tap Add zone");
                // phone.Screen is the screen after the last Send; the info card pops up only on
                // some zone additions and must be dismissed before the picker can be tapped.
                if (phone.Screen.Contains("popup: InfoCardPage"))
                {
                    phone.Send("tap DONE");
                }
                Send(phone, "tap pckZoneName", "tap " + zone, "tap OK", "tap btnNext", "tap NEXT");
            }
            // zones must hold at least one name, as Enumerable.Last throws on an empty sequence.
            phone.Send("tap " + zones.Last());
            return WaitFor(phone, "page: AddApplianceSuccess");
        }

        /// <summary>
        /// The appliance added into the zone Living Room, whose overview is open.
        /// </summary>
        private static void AddApplianceAndOpenItsZone(PhoneSession phone)
        {
            AddAppliance(phone, "Living Room");
            OpenZone(phone, "Living Room");
        }

        /// <summary>
        /// From the success page, back to the site overview, refreshed from the server, and into the zone.
        /// </summary>
        private static string OpenZone(PhoneSession phone, string zone)
        {
            // Pull to refresh reloads the site overview so the zone reflects what the server
            // holds, and the zone page is returned for assertions.
            Send(phone, "tap DONE", "tap pullToRefreshOverview");
            return phone.Send("tap " + zone);
        }

        /// <summary>
        /// From the zone overview: Change Wi-Fi connection, over Bluetooth, to the page with what the appliance holds.
        /// </summary>
        private static string ReadWifi(PhoneSession phone)
        {
            // Step 1 connects over Bluetooth; the edit page appears only after the appliance's
            // current settings arrive.
            Send(phone, "tap btnApplianceOptions", "tap Change Wi-Fi connection", "tap btnStep1Next");
            return WaitFor(phone, "page: EditApplianceNetwork");
        }

        /// <summary>
        /// Sends each line in order and returns the final screen; with no lines it returns the
        /// current screen unchanged.
        /// </summary>
        private static string Send(PhoneSession phone, params string[] lines)
        {
            foreach (var line in lines)
            {
                phone.Send(line);
            }
            return phone.Screen;
        }

        /// <summary>
        /// Lets the phone run (the Bluetooth work goes on between the user's actions) until the screen shows the text.
        /// </summary>
        private static string WaitFor(PhoneSession phone, string text, int seconds = 20)
        {
            // The text is checked only after each one-second wait, so even text already shown
            // costs one wait; the loop fails with the session log once the limit is exceeded, e.g.
            // after about 20 waits with the default.
            for (var start = DateTime.UtcNow; !phone.Send("wait 1").Contains(text);)
            {
                Assert.True(DateTime.UtcNow - start < TimeSpan.FromSeconds(seconds), "No \"" + text + "\" after " + seconds + " s:\n" + phone.Log);
            }
            return phone.Screen;
        }

        #endregion
    }
}
