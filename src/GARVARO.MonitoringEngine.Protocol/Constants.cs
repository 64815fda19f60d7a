/*
 * Gathers the fixed string IDs of the PICL protocol into three nested tables (component, group and
 * property) and builds PICLProperty descriptors from a display name, one ID of each kind and a
 * final flag. Those descriptors are the keys the rest of the program uses.
 * PrinterStatusViewModel.ValueOf returns the first latest response that matches a descriptor, and
 * Refresh, ShowMessage and ShowSupply read descriptors such as PrinterNetworkIdentifier,
 * DisplayedErrorTitle and SubstrateWidth after each property or status event. The readonly
 * descriptors are built once by static initializers from the ID tables. The adapter, SSID,
 * wireless and password descriptor fields have no initializer and stay at their default until some
 * code assigns them. CommunicationPort is the fallback port that ConnectWifiAsync uses when the
 * PrinterPort preference is not set.
 */
using System.Text.Json.Serialization;

namespace GARVARO.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// Holds every fixed identifier the protocol layer uses to address a printer, so all code
    /// shares one spelling of each ID instead of repeating the text.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// TCP port for printer communication. Every connection depends on this one value, so
        /// changing it moves all traffic to a different port.
        /// </summary>
        public const int CommunicationPort = 9102; 
        /// <summary>
        /// The trailing space is part of the value, so joining it with an interface name needs no
        /// separator: "Interface " + USBInterface gives "Interface USB". Trimming it would produce
        /// "InterfaceUSB".
        /// </summary>
        public const string InterfacePrefix = "Interface ";
        /// <summary>
        /// Joined with InterfacePrefix to form a full interface name; see the worked example on
        /// InterfacePrefix.
        /// </summary>
        public const string USBInterface = "USB";
        /// <summary>
        /// Joined with InterfacePrefix in the same way, giving "Interface Bluetooth".
        /// </summary>
        public const string BluetoothInterface = "Bluetooth";

        /// <summary>
        /// Component IDs name the firmware module that owns a property. Each descriptor in
        /// ConstPICLProperties pairs one of these with a group ID and a property ID. The struct
        /// holds only static members, so an instance carries no data.
        /// </summary>
        public readonly struct PICLComponentIds
        {
            /// <summary>
            /// Owner of most printer, substrate and print-setting descriptors below. Changing this
            /// value re-targets all of them at once.
            /// </summary>
            public static readonly string FirmwareDriver = "B80EB2EA-4F49-423A-875C-8ACB1ACB9734";
            /// <summary>
            /// No descriptor in this file uses this ID, but it is public and may be referenced from
            /// other code.
            /// </summary>
            public static readonly string PropertyServer = "955CFDC2-8EA6-478E-A927-7C870022EA03";
            /// <summary>
            /// Owner of six descriptors in the Bluetooth group: BleMacAddress, IsBluetoothEnabled,
            /// BluetoothVersion, BluetoothIsOwned, BluetoothSetOwner and
            /// BluetoothTriggerForgetOwner. Changing it re-targets all six together.
            /// </summary>
            public static readonly string BluetoothDriver = "425C8FBE-B325-4F68-AB07-D1B2DDC0DC49";
            /// <summary>
            /// Owner of the displayed-error, OK-button, display-preference and USB-connection
            /// descriptors.
            /// </summary>
            public static readonly string PerMainAndApps = "9829BC5B-6892-46DB-A8AA-A6FEAB588255";
            /// <summary>
            /// Owner of the whole-group adapter and SSID descriptors, the certificate store, the
            /// wireless-adapter flag and the print job port.
            /// </summary>
            public static readonly string NetworkConfigManager = "7B72F275-4D29-42A2-97F2-CBC2FCDD633E";
            /// <summary>
            /// Owner of the time, interface, USB mass storage and admin password descriptors.
            /// </summary>
            public static readonly string SystemManager = "B499359B-D1A1-4F3A-A41E-6700559656C4";
            /// <summary>
            /// Owner of every upgrade descriptor, including the upgrade error flags that sit in the
            /// Error group.
            /// </summary>
            public static readonly string UpgradeLauncher = "C410D056-4CAD-475B-8634-33EFA57EF026";
            /// <summary>
            /// Owner of the ZPL settings, the configuration label and the sales demo label
            /// descriptors.
            /// </summary>
            public static readonly string ZplHost = "33B8580D-7AB6-4D89-ADEE-0A499BB6D062";
            /// <summary>
            /// Owner of the user-file space descriptors.
            /// </summary>
            public static readonly string HttpServer = "BE7B13AA-9A74-4809-91F5-8B2B81626C62";
            /// <summary>
            /// Owner of EnableJobLogging only.
            /// </summary>
            public static readonly string JobHandler = "15C182D3-7F25-40AE-AF4E-36DAAD1DA4A4";
        }

        /// <summary>
        /// Group IDs sort properties within a component. The same group is shared across
        /// components; for example, General is used with FirmwareDriver, SystemManager,
        /// NetworkConfigManager and HttpServer.
        /// </summary>
        public struct PICLGroupIds
        {
            /// <summary>
            /// The most widely shared group. The component ID is what tells its properties apart.
            /// </summary>
            public static readonly string General = "99A61D40-20CE-41EA-A579-EB92C6ED94C6";
            /// <summary>
            /// A different group from General, so a descriptor built with AppGeneral addresses
            /// another group even when its component and property ID match a General descriptor.
            /// </summary>
            public static readonly string AppGeneral = "D0A44889-40A2-46D2-AB35-8BEE60CBBB28";
            /// <summary>
            /// Group of SubstratePartNumber, SubstrateWidth, SubstrateHeight,
            /// SubstrateRemainingPercent, FileRevisionLabelLibrary and FileUpdateNewYBdata, all
            /// under FirmwareDriver. Their values feed ShowSupply and the label library version
            /// shown on the status page.
            /// </summary>
            public static readonly string SubstratePrinterProperties = "41B87577-BD88-48CE-BF21-BF5A6BFC9FE3";
            /// <summary>
            /// Group of FirmwareVersion, PrinterSerialNumber and PrinterLocation, all owned by
            /// FirmwareDriver. Refresh shows the first two as they are reported.
            /// </summary>
            public static readonly string ProductInfo = "222D688A-1554-4C0E-B7A0-0BC377EF4071";
            /// <summary>
            /// Unlike the fields around it, this is neither readonly nor const, so any code may
            /// assign it at runtime, and readers see whatever was last stored. Its value does not
            /// follow the GUID pattern the other IDs use.
            /// </summary>
            public static string Adapter1 = "DummyAdapter1";
            /// <summary>
            /// Assignable at runtime in the same way as Adapter1.
            /// </summary>
            public static string Adapter2 = "DummyAdapter2";
            /// <summary>
            /// Used by seven descriptors. The component ID is what decides which module answers for
            /// each of them.
            /// </summary>
            public static readonly string Bluetooth = "91A05C78-FBF2-4387-A3DF-2B2EA87D39C5";
            /// <summary>
            /// Group of the two lifetime counters, LifetimeFeetPrinted and LifetimeLabelsPrinted.
            /// Both are owned by FirmwareDriver and built with the final argument false.
            /// </summary>
            public static readonly string AnalyticsLifetime = "712BCB93-845A-4525-BD07-F4A4BE17EFE4";
            //Adapter GroupID
            public static readonly string AllAdaptersGroup = "8D8870D4-F44C-4A4F-9ED8-BF5EA1412505";
            //SSID GroupID
            public static readonly string AllSsidGroup = "336262AF-3FEE-4F46-B970-61A1B93A36C3";
            //Error GroupID
            public static readonly string UserError = "3423DD8F-23D7-44C7-A6DA-01ED76A7A544";
            /// <summary>
            /// No descriptor in this file uses this ID. Error-state descriptors below use UserError
            /// or Error instead.
            /// </summary>
            public static readonly string PrinterError = "8731C104-D28B-4819-8D2E-548758FE7B75";
            /// <summary>
            /// The only descriptor in this group is IsUsbConnected.
            /// </summary>
            public static readonly string LocallyStoredPreferences = "80453947-6089-4EC7-9742-AAF6725EFAEA";
            /// <summary>
            /// Group of MeasurementUnit and ChangePrinterLanguage, both owned by PerMainAndApps.
            /// </summary>
            public static readonly string DisplayPreferences = "42A35D75-EA59-4012-8996-8813760C353A";
            /// <summary>
            /// The only descriptor built with this group is UserDensityAdjustment.
            /// </summary>
            public static readonly string PrintEnergy = "6E6CC322-35C8-446F-A612-B9AE0850F9E9";
            /// <summary>
            /// Shared by four owners: FirmwareDriver (RotatePage, PrintingIsStopped), ZplHost
            /// (landscape mode, labels, ZPL settings), NetworkConfigManager (PortNumber) and
            /// JobHandler (EnableJobLogging). Within this group, only the component and property ID
            /// tell these descriptors apart.
            /// </summary>
            public static readonly string PrintOperations = "6883533A-B81A-40AD-8F1A-722A99A3AB41";
            /// <summary>
            /// Holds SubstrateIsInvalid and the three upgrade failure flags. Those flags belong to
            /// UpgradeLauncher but sit here rather than in UpgradeOperations.
            /// </summary>
            public static readonly string Error = "2EBF9DEF-D51C-47FE-935E-5EDCC530B867";
            //Upgrade Group
            public static readonly string UpgradeOperations = "8599A70D-2F5F-4B70-90A5-1AB10BDEB1C9";
            /// <summary>
            /// Used by the AllInterfaces descriptor, which has no property ID and so addresses the
            /// group as a whole.
            /// </summary>
            public static readonly string AllInterfaces = "8BBC806C-67DA-4407-BF79-D794E8DD3A67";
        }
        /// <summary>
        /// Property IDs name single values inside a group. They are static readonly rather than
        /// const, so other assemblies read them at runtime instead of copying them in at compile
        /// time.
        /// </summary>
        public readonly struct ConstPICLPropertyIds
        {

            /// <summary>
            /// Together with its component and group, this forms the FirmwareVersion descriptor
            /// below.
            /// </summary>
            public static readonly string FirmwareVersion = "ACEB1224-1DAF-42A2-BBAA-4678D5D3C8DA";
            /// <summary>
            /// Used by the descriptor named FileRevisionLabelLibrary, so a search by that
            /// descriptor name will not match this field name.
            /// </summary>
            public static readonly string YBFileJsonRevision = "C2AFA71A-1D52-4AF7-8809-B19A1F239D6A";
            /// <summary>
            /// Refresh copies this value unchanged into PrinterSerialNumber. The result is null
            /// while the printer has not reported it.
            /// </summary>
            public static readonly string PrinterSerialNumber = "AE2955D7-1AE3-4520-BB1C-1DC0C2B5A58B";
            /// <summary>
            /// Refresh uses this value twice. It becomes PrinterName, and when no Bluetooth printer
            /// supplies a driver name, the model is the first PrinterData entry whose DriverName
            /// the identifier contains. An identifier that matches none gives the translated
            /// Unknown_Printer, and a null identifier gives a null model.
            /// </summary>
            public static readonly string PrinterNetworkIdentifier = "204E0BBD-9DF2-443B-97C1-B467DA054113";
            /// <summary>
            /// ShowSupply shows this text unchanged as SupplyName.
            /// </summary>
            public static readonly string SubstratePartNumber = "1F59F145-04F2-4199-ABC9-4FA9BDEC89EB";
            /// <summary>
            /// ShowSupply parses this as a whole number of mils and divides it by 1000, so "4000"
            /// shows as 4.00 in. If either this or the height fails int.TryParse, SupplyDimensions
            /// becomes null.
            /// </summary>
            public static readonly string SubstrateWidth = "DA6D0191-4329-4E8C-9B68-456ACEB4F7DF";
            /// <summary>
            /// Combined with the width, for example 4000 by 6000 gives "4.00 in x 6.00 in". A value
            /// with a fraction, such as "6000.5", fails int.TryParse and blanks the whole size.
            /// </summary>
            public static readonly string SubstrateHeight = "0A610815-EE87-45D1-8CC8-1C719C558332";
            /// <summary>
            /// Parsed as a whole percent. "75" gives SupplyRemaining 0.75 and the text "75%". A
            /// missing or non-integer value gives 0 and null text, so the bar cannot tell an
            /// unknown amount from an empty supply.
            /// </summary>
            public static readonly string SubstrateRemainingPercent = "946A015D-6FE0-42B8-A194-79994463B4D3";
            /// <summary>
            /// ShowSupply shows the translated Invalid_Supply text only for the exact string
            /// "true". The comparison is case-sensitive, so "True" leaves SupplyInValidText null.
            /// </summary>
            public static readonly string SubstrateIsInvalid = "3033B200-8D64-4D46-A50E-12E93BA03F42";
            /// <summary>
            /// ShowMessage parses this case-insensitively into
            /// PrinterStatusDetailsModel.PrinterStatus. A missing value or a name that matches no
            /// enum member falls back to Connected.
            /// </summary>
            public static readonly string DisplayedErrorSeverity = "78C70C95-068B-4EBA-AC29-9B72246F7D87";
            /// <summary>
            /// Becomes Message. The log entry name adds it after the title and ": " only when it is
            /// non-empty, so title "Paper Out" with body "Load labels" logs "Paper Out: Load
            /// labels", and an empty body logs "Paper Out".
            /// </summary>
            public static readonly string DisplayedErrorBody = "1465C679-31E4-4FE0-8AAE-739B226735EF";
            /// <summary>
            /// Becomes RemedyExplanationMessage. A change in this value alone still replaces
            /// PrinterStatusDetails and calls LogMessage, which returns early when the open entry's
            /// name is unchanged.
            /// </summary>
            public static readonly string DisplayedErrorRemedy = "CDA4804D-E2DB-4645-AB48-36C18F18E3DE";
            /// <summary>
            /// Drives ShowMessage. A null or empty title means no message, so MessageTitle becomes
            /// the translated Ready while the session is fully connected, or null otherwise.
            /// LogMessage then gets null, which marks the last open entry as acknowledged and adds
            /// nothing.
            /// </summary>
            public static readonly string DisplayedErrorTitle = "ACDA858D-A78B-4E3E-B185-ED7D4E8C2D1C";
            /// <summary>
            /// A different ID from DisplayedErrorTitle, although both descriptors share
            /// PerMainAndApps and UserError.
            /// </summary>
            public static readonly string DisplayedErrorShortTitle = "ABF1EA80-0162-49F7-ADDA-47763F2BB392";
            /// <summary>
            /// No descriptor is built from this ID here. The Adapter1IsWireless and
            /// Adapter2IsWireless fields have no initializer in this file.
            /// </summary>
            public static readonly string IsWireless = "DC83D8E5-D0D3-40CB-8519-88CADF6B550A";
            /// <summary>
            /// The property ID behind MAC address values. The Bluetooth MAC uses its own ID,
            /// BLEMacAddress.
            /// </summary>
            public static readonly string MacAddress = "0AD755CE-9FC7-4C6C-B7BA-69A40FA3227F";
            /// <summary>
            /// A printer property ID, separate from the address string that ConnectWifiAsync stores
            /// in PrinterIp after the service starts.
            /// </summary>
            public static readonly string IpAddress = "85BA3FE7-596A-467A-ADB0-14D665DB27EF";
            /// <summary>
            /// Like the other adapter settings, this ID carries no adapter number.
            /// Adapter1IsDhcpEnabled and Adapter2IsDhcpEnabled are declared as separate descriptor
            /// fields.
            /// </summary>
            public static readonly string IsDhcpEnabled = "455F3E1D-7F31-4194-965C-574D1127B584";
            /// <summary>
            /// Separate from EnableWirelessNetworkComplete on the next line and from the band IDs
            /// Enable2_4GHzNetwork and Enable5GHzNetwork.
            /// </summary>
            public static readonly string EnableWirelessNetwork = "D527BFD4-A24B-4867-9B4D-03508ABAC7F9";
            /// <summary>
            /// The descriptor field of this name is spelled EnableWirelssNetworkComplete, so a
            /// search for this exact name in ConstPICLProperties finds no match.
            /// </summary>
            public static readonly string EnableWirelessNetworkComplete = "B9C4E7B6-2B39-4520-9950-A67719B2BD50";
            /// <summary>
            /// Adapter1Gateway and Adapter2Gateway are the descriptor fields named after this ID.
            /// Neither has an initializer in this file.
            /// </summary>
            public static readonly string Gateway = "E430B36D-2475-4E1B-875B-A6202A96DEC0";
            /// <summary>
            /// Adapter1SubnetMask and Adapter2SubnetMask are the matching descriptor fields, and
            /// both keep their default until assigned.
            /// </summary>
            public static readonly string SubnetMask = "6D21DFD4-F7DB-4CC7-A9C9-8B98DCE708F3";
            /// <summary>
            /// A printer-side connection ID. The IsActivePrinterConnection flag on the status page
            /// comes from the service's ServiceState being FullyConnected, not from ValueOf on a
            /// descriptor.
            /// </summary>
            public static readonly string IsConnected = "07E878A0-A786-415E-B6F7-D523FC87493A";
            /// <summary>
            /// Read through the descriptor field BleMacAddress, whose name uses different letter
            /// case. Refresh shows the value as BleMacAddress whatever the connection type.
            /// </summary>
            public static readonly string BLEMacAddress = "3A4813FC-5893-488A-BF33-9F5878953852";
            /// <summary>
            /// Refresh shows this value as BluetoothVersionNumber, copied unchanged.
            /// </summary>
            public static readonly string BluetoothVersion = "02867023-D74B-47C7-86DE-D5A57B9940A3";
            /// <summary>
            /// Used by the PrinterLocation descriptor, so the field names differ.
            /// </summary>
            public static readonly string Location = "0C113297-4267-4768-BA65-2B22F2660233";
            /// <summary>
            /// A lifetime counter in the AnalyticsLifetime group. It is separate from the archived
            /// analytics files that GetDataCaptureFiles copies from /Store/Analytics/Archived.
            /// </summary>
            public static readonly string LifetimeFeetPrinted = "DB0DD746-B8F3-49C4-886B-2F2D32C8C7C3";
            /// <summary>
            /// The second lifetime counter next to LifetimeFeetPrinted, addressed by the same
            /// component and group.
            /// </summary>
            public static readonly string LifetimeLabelsPrinted = "F5561308-33DE-420A-90B4-A3364F4AD429";
            /// <summary>
            /// This value and the Max and Min IDs below are separate properties; their descriptors
            /// share one component and one group.
            /// </summary>
            public static readonly string TearOffAdjust = "1EBC8CC9-92EF-409D-8D6D-DFF242630FCE";
            /// <summary>
            /// The upper bound of TearOffAdjust in mils. PrinterStatusViewModel takes its own
            /// TearOffAdjustMax from the service's property of that name, not through ValueOf.
            /// </summary>
            public static readonly string TearOffAdjustMax = "F2A1CFD9-7052-44A0-9743-07B235E1A388";
            /// <summary>
            /// The lower bound in mils, so 250 would be a quarter inch. Refresh takes
            /// TearOffAdjustMin from the service's property of the same name.
            /// </summary>
            public static readonly string TearOffAdjustMin = "7802AB06-7B12-47B3-98C1-19390D971F0C";
            /// <summary>
            /// The horizontal print offset in mils. Its descriptor shares FirmwareDriver and
            /// General with the tear-off values.
            /// </summary>
            public static readonly string UserXOffset = "AA51BAD7-DC86-4F0F-9C0F-A035C490C31C";
            /// <summary>
            /// The vertical counterpart of UserXOffset. Its descriptor's display name writes
            /// "offset" in lowercase, so a match on display text must not assume the X spelling.
            /// </summary>
            public static readonly string UserYOffset = "27988904-F5A3-47E2-A3C5-747C30CB01BE";
            /// <summary>
            /// Owned by PerMainAndApps in DisplayPreferences, unlike the FirmwareDriver mils values
            /// declared around it.
            /// </summary>
            public static readonly string MeasurementUnit = "61694461-E22C-40D5-87F6-57A01074CD6E";
            /// <summary>
            /// A whole number in hundredths of a percent, so one whole percent is 100.
            /// </summary>
            public static readonly string UserDensityAdjustment = "58FE808A-5318-4399-ABC6-0075D7AAB074";
            /// <summary>
            /// A FirmwareDriver setting in PrintOperations. ZplLandscapeMode, in the same group,
            /// belongs to ZplHost instead.
            /// </summary>
            public static readonly string RotatePage = "A2FE1E8F-BB53-4773-A8EF-B6D0179661C8";
            /// <summary>
            /// Its descriptor's display name is this field name written without spaces, unlike most
            /// display names here.
            /// </summary>
            public static readonly string ZplLandscapeMode = "2319413F-8F66-4FDD-83BC-03D6A688BF45";
            /// <summary>
            /// Read through the descriptor displayed as "External USB Available" under
            /// SystemManager and General.
            /// </summary>
            public static readonly string UsbMassStorageEnabled = "963E585A-72A4-4574-9908-DC6284C9CDD4";
            /// <summary>
            /// Used by the Authentication descriptor field, which has no initializer in this file.
            /// </summary>
            public static readonly string Authentication = "052E5163-6A2B-4314-BB86-668C3BB90DD7";
            /// <summary>
            /// Goes with Authentication and IsEnterpriseNetwork. The descriptor fields named after
            /// all three, with and without the Ssid prefix, have no initializer in this file.
            /// </summary>
            public static readonly string Encryption = "99CD006A-DA3A-46E9-8C8D-DCD17FEC2626";
            /// <summary>
            /// Both IsEnterpriseNetwork and SsidIsEnterpriseNetwork are descriptor fields named
            /// after this ID.
            /// </summary>
            public static readonly string IsEnterpriseNetwork = "95EDEB42-6F8E-42D6-A599-B71058B20753";
            /// <summary>
            /// Adapter1Ssid and Adapter2Ssid name one descriptor field for each adapter. AllSsids
            /// instead reads the whole AllSsidGroup with a null property ID.
            /// </summary>
            public static readonly string Ssid = "6392F424-FEF5-4303-8612-02BA66744C27";
            /// <summary>
            /// ClearTextAdminPassword below holds this same string, so both names resolve to one
            /// ID.
            /// </summary>
            public static readonly string AdministratorPassword = "A48B8761-ECCE-4835-B642-130FC9865F5E";
            /// <summary>
            /// Shares SystemManager and General with SetTime and TimeZone. The three descriptors
            /// differ only by property ID, display name and final argument.
            /// </summary>
            public static readonly string SystemTime = "D86A9F8B-4251-4CAC-B09B-C79AF5BE29EB";
            /// <summary>
            /// Its descriptor sits in LocallyStoredPreferences under PerMainAndApps, not under
            /// SystemManager with UsbMassStorageEnabled.
            /// </summary>
            public static readonly string IsUsbConnected = "F6A66ADF-4C26-49C1-9F9B-81ABB75C7285";
            /// <summary>
            /// Refresh shows printing as stopped only for the exact text "true".
            /// ApplyPrintingIsStoppedChangesAsync sends the opposite of the shown state and updates
            /// the button at once; the next Refresh overwrites that with whatever the printer
            /// reports.
            /// </summary>
            public static readonly string PrintingIsStopped = "E47994EA-42C9-4D2E-A414-F6B6D4BFE172";
            /// <summary>
            /// The printer's Bluetooth switch, read through BluetoothDriver in the Bluetooth group.
            /// </summary>
            public static readonly string IsBluetoothEnabled = "5E0CF692-0E3B-4DB5-9311-52F313439BC4";
            /// <summary>
            /// One of three ownership IDs, with BluetoothSetOwner and BluetoothTriggerForgetOwner.
            /// Each has its own descriptor with the final argument false.
            /// </summary>
            public static readonly string BluetoothIsOwned = "3656784E-F998-4BE8-B4B5-F67CD0FB1E7C";
            /// <summary>
            /// Separate from BluetoothSetOwner on the next line. Only the property ID and display
            /// name tell their descriptors apart.
            /// </summary>
            public static readonly string BluetoothTriggerForgetOwner = "F6853137-F06D-42FF-989C-D3C442F61E1A";
            /// <summary>
            /// The descriptor built from this ID shares component, group and final argument with
            /// BluetoothIsOwned.
            /// </summary>
            public static readonly string BluetoothSetOwner = "1DC8D7C2-4DD2-402D-8D98-F4E931EA41E4";
            /// <summary>
            /// Its descriptor has the final argument true, like SystemTime, while SetTime's has
            /// false.
            /// </summary>
            public static readonly string TimeZone = "5BF177F8-9186-402A-919D-02D4B069E72D";
            /// <summary>
            /// Its descriptor has the final argument false and sits in FirmwareDriver's General
            /// group with TriggerSystemReboot.
            /// </summary>
            public static readonly string IdentifyPrinter = "919DFD27-8241-4AEF-B0AF-C330AD8D3F09";
            /// <summary>
            /// Used by the TriggerSystemReboot descriptor in the General group of FirmwareDriver.
            /// </summary>
            public static readonly string TriggerSystemReboot = "F633320B-B64C-4029-8971-D1B763FC1B50";
            /// <summary>
            /// Written through the SetTime descriptor, whose display name gives the expected field
            /// order. SystemTime is a separate ID.
            /// </summary>
            public static readonly string SetTime = "8ACBF566-75A1-4558-BDC0-82B5A9AD9306";
            /// <summary>
            /// Its descriptor shares SubstratePrinterProperties and the final argument false with
            /// FileRevisionLabelLibrary, whose value Refresh shows as LabelLibraryFileVersion.
            /// </summary>
            public static readonly string FileUpdateNewYBdata = "CCEAAFBD-9C8F-4A75-89F7-2DF2BA68C0E1";
            /// <summary>
            /// The first of three file name IDs, with ClientCertificateFileName and
            /// ClientKeyFileName. Their descriptor fields have no initializer in this file.
            /// </summary>
            public static readonly string ServerCertificateFileName = "E2FE22BB-5EC5-4A3B-B4CC-7E0491C5D102";
            /// <summary>
            /// Names a file property, separate from the CertificateStore folder that
            /// ImportFilesPageModel sends picked certificates into.
            /// </summary>
            public static readonly string ClientCertificateFileName = "39F5ADE3-2BC4-4685-A66F-79EF866D3CE5";
            /// <summary>
            /// The third file name ID, and the only one of the three that names a key rather than a
            /// certificate.
            /// </summary>
            public static readonly string ClientKeyFileName = "4CBD50DC-2310-415B-B273-9A5092257BDE";
            /// <summary>
            /// ImportFilesPageModel sends picked certificates to the folder this property reports.
            /// It falls back to /Store/Certificates while ValueOf returns null, and it reads the
            /// value at construction, so a later change is not picked up.
            /// </summary>
            public static readonly string CertificateStore = "6890AE5C-F717-46E5-B0C0-F34E1884FB12";
            /// <summary>
            /// The descriptor field of the same name has no initializer here, like EAPUserName and
            /// KeyInPlainText.
            /// </summary>
            public static readonly string ExtensibleAuthenticationProtocol = "AFA62693-D127-412F-8AB6-3C7E0708FC86";
            /// <summary>
            /// Declared with the other enterprise-network IDs. Its descriptor field also keeps its
            /// default until assigned.
            /// </summary>
            public static readonly string KeyInPlainText = "DCF34F0D-B6E4-4B1A-A313-B1BD19F71590";
            /// <summary>
            /// Same pattern as the two IDs above: an ID here and a same-named descriptor field
            /// without an initializer.
            /// </summary>
            public static readonly string EAPUserName = "068AF0B7-1DA9-49AA-ACB4-EFCECF3E1A32";
            /// <summary>
            /// The WiFiVersion on the status page comes from the service's WiFiVersionNumber
            /// property, not from ValueOf with this ID.
            /// </summary>
            public static readonly string WirelessFirmwareVersion = "81E1AA05-FC64-40D4-8936-C54354258CC1";
            /// <summary>
            /// SubmitScan and ScanComplete are separate IDs, one for each step of a scan.
            /// </summary>
            public static readonly string SubmitScan = "5E8B825D-A4D0-4D43-8C0B-7B0188DF3A31";
            /// <summary>
            /// The second of the two scan IDs. The descriptor fields SubmitScan and ScanComplete
            /// have no initializer here.
            /// </summary>
            public static readonly string ScanComplete = "7D5CBE7C-3B8A-4CB2-BC9B-D81870B2E9F3";
            /// <summary>
            /// Adapter1SubmitConfig and Adapter2SubmitConfig are the per-adapter descriptor fields
            /// named after this ID. SubmitWirelessConfig below is a different ID.
            /// </summary>
            public static readonly string SubmitConfig = "0A43DCF1-3A40-4046-9C7D-E0C3C59D1B31";
            /// <summary>
            /// The descriptor field that refers to this is spelled SubmitWirelssConfig.
            /// </summary>
            public static readonly string SubmitWirelessConfig = "010BEB58-320D-4CAF-8306-193F5DD923EC";
            /// <summary>
            /// A separate ID from IsConnected above. The descriptor field of this name has no
            /// initializer.
            /// </summary>
            public static readonly string WirelessConnectionStatus = "BD938B15-0910-4D1E-B2B0-BAD4D0F93482";
            /// <summary>
            /// Declared next to the wireless status ID. Its descriptor field keeps its default
            /// until assigned.
            /// </summary>
            public static readonly string DisconnectWirelessNetwork = "1955C1F6-C1EF-416C-878E-660200B99B0F";
            /// <summary>
            /// Its descriptor is owned by ZplHost in PrintOperations with the final argument false,
            /// like SalesDemoLabel.
            /// </summary>
            public static readonly string ZplPrintConfigurationLabel = "AD7232D6-F25B-4C7E-93AF-F1417EC2F100";
            /// <summary>
            /// Refresh sets SettingsLocked only for the exact text "true". UnlockSettingsAsync
            /// sends a password through the service, and the lock state the page shows changes only
            /// when the next Refresh reads this value again.
            /// </summary>
            public static readonly string UserEditableSettingsLock = "44C485E7-DA5D-4DF1-98B1-19DAB35564F2";
            /// <summary>
            /// Its descriptor is the one Bluetooth-group entry owned by FirmwareDriver rather than
            /// BluetoothDriver.
            /// </summary>
            public static readonly string BluetoothButtonEnabled = "7BF076AF-F9F6-4039-A04E-59A69EF52F50";
            /// <summary>
            /// The first of four ZPL setting IDs, each with its own ZplHost descriptor in
            /// PrintOperations.
            /// </summary>
            public static readonly string ZplEmulatedDpi = "873082B1-3902-4C70-9859-DE823B1B273B";
            /// <summary>
            /// Separate from ZplFormatPrefix and ZplDelimiterCharacter, although their descriptors
            /// share component and group.
            /// </summary>
            public static readonly string ZplControlPrefix = "6EB0F47F-8FEA-457D-9033-46E52AB737DE";
            /// <summary>
            /// The third ZPL setting ID. Its descriptor's display name starts "Zpl", not "ZPL".
            /// </summary>
            public static readonly string ZplDelimiterCharacter = "CA3D2A8F-144A-4285-A841-AE2F8B21E31A";
            /// <summary>
            /// The last ZPL setting ID. Like the three before it, its descriptor has the final
            /// argument false.
            /// </summary>
            public static readonly string ZplFormatPrefix = "43AEBC7B-1DD6-422D-A089-EE6A361BDB00";
            /// <summary>
            /// The first of three configuration file IDs, all owned by FirmwareDriver in General.
            /// All three descriptors carry the display text "Certificate Store", so a list keyed on
            /// display text cannot tell them apart.
            /// </summary>
            public static readonly string ConfigFileName = "6763CADF-DEF8-4680-A148-330FE0273B7F";
            /// <summary>
            /// Shares component, group, display text and final argument with ConfigFileName, so the
            /// property ID is the only difference.
            /// </summary>
            public static readonly string ConfigFileUpdateAvailable = "5BF74867-5492-47C1-B624-FD9DCB3DB3B9";
            /// <summary>
            /// The third ID that shares the "Certificate Store" display text. A search by display
            /// text therefore returns four descriptors, counting CertificateStore.
            /// </summary>
            public static readonly string ConfigFileImportError = "8D94B9C8-5333-4AA6-A1B2-4E5E349A10E2";
            /// <summary>
            /// Refresh sets WirelessAdapterFound only for the exact text "true", so any other or
            /// missing value reads as false.
            /// </summary>
            public static readonly string WirelessAdapterFound = "49646FC9-3BA3-40B5-9879-3E3CA135D56C";
            /// <summary>
            /// Used by the descriptor labelled "Print Job Request Port Number". It is a printer
            /// property, separate from CommunicationPort.
            /// </summary>
            public static readonly string PortNumber = "E279DCEB-CE67-436D-90E5-A6963FB8F31F";
            /// <summary>
            /// Its descriptor sits with the configuration label under ZplHost and PrintOperations.
            /// </summary>
            public static readonly string SalesDemoLabel = "C5E8C2FD-20C4-4474-A9B2-C007F8ED01E7";

            //Upgrade Properties 
            public static readonly string UpgradeInProgress = "7AA5CC2A-C401-4282-8C30-DBC9E5CAB9FC";
            /// <summary>
            /// The upgrade IDs that follow are used by UpgradeLauncher descriptors in
            /// UpgradeOperations or Error.
            /// </summary>
            public static readonly string UpgradeHeaderJson = "274F2A7A-56AC-4C24-8989-D2DA6C9AD6C8";
            /// <summary>
            /// Its descriptor sits in UpgradeOperations under UpgradeLauncher, with the final
            /// argument false like every upgrade descriptor here.
            /// </summary>
            public static readonly string UpgradeProcessCheck = "60193EA2-0F62-4F6D-9C50-70A19E3B0403";
            /// <summary>
            /// Separate from UpgradeInProgress and UpgradeProcessCheck. All three share component
            /// and group.
            /// </summary>
            public static readonly string TriggerFirmwareUpgrade = "32EB2C67-9EA1-4688-9226-15CD88FCA9B8";
            /// <summary>
            /// A separate ID from OkButtonActive. ShowMessage reads only OkButtonActive when
            /// building PrinterStatusDetails.
            /// </summary>
            public static readonly string OkButtonAcknowledged = "9DB70CA2-75D8-4D0A-800E-F95CD59A510C";
            /// <summary>
            /// ShowMessage sets OkButtonActive only on the exact text "true". A change in it alone
            /// replaces PrinterStatusDetails, and LogMessage then returns early because the open
            /// entry's name has not changed.
            /// </summary>
            public static readonly string OkButtonActive = "1B30CA5C-2431-48B8-B1AC-A511A44F52A5";
            /// <summary>
            /// Used with SystemManager in the General group, not with the AllInterfaces group.
            /// </summary>
            public static readonly string AddInterface = "833A537E-B238-4C13-A361-57DCB3CD4116";
            /// <summary>
            /// Paired with PasswordIsValid. The passcode pair below follows the same input and
            /// result pattern.
            /// </summary>
            public static readonly string PasswordInputToValidate = "DCD74F7D-2347-4E5A-8718-B444B279D8C7";
            /// <summary>
            /// The result ID for the password input above. Its descriptor field has no initializer.
            /// </summary>
            public static readonly string PasswordIsValid = "43836916-2C7C-41F2-9633-126F76BD4226";
            /// <summary>
            /// The passcode input ID. Its result is RecoveryPasscodeIsValid, not a PasscodeIsValid
            /// ID.
            /// </summary>
            public static readonly string PasscodeInputToValidate = "5CE49EA1-9CCB-46F6-B564-DD4D357697A1";
            /// <summary>
            /// The result ID for the passcode input. Its descriptor field keeps its default until
            /// assigned.
            /// </summary>
            public static readonly string RecoveryPasscodeIsValid = "4E236D18-36D7-4378-BF2C-EC3FC8BBDCA3";
            /// <summary>
            /// Its descriptor is built in SystemManager's General group next to
            /// ClearTextAdminPassword.
            /// </summary>
            public static readonly string AdminPasswordEnabled = "6703B786-DDAF-4686-A3BC-E551396CF7CB";
            /// <summary>
            /// Same value as AdministratorPassword above.
            /// </summary>
            public static readonly string ClearTextAdminPassword = "A48B8761-ECCE-4835-B642-130FC9865F5E";
            /// <summary>
            /// FreeSpace, UsedSpace and RefreshUserFilesSpace are three separate IDs, all owned by
            /// HttpServer.
            /// </summary>
            public static readonly string UserFilesFreeSpaceInBytes = "A5FE9EF1-E86D-47FE-B236-5D362C95B65E";
            /// <summary>
            /// The second of the three user-file IDs. Its descriptor has the final argument false.
            /// </summary>
            public static readonly string UserFilesUsedSpaceInBytes = "C5C4F92C-9125-4EB0-8941-465826CE2AFB";
            /// <summary>
            /// The third user-file ID, declared next to the free and used space IDs it goes with.
            /// </summary>
            public static readonly string RefreshUserFilesSpace = "6148B24E-91E7-4595-AC3E-73CD9B284015";
            /// <summary>
            /// Its descriptor is one of the three upgrade failure flags in the Error group.
            /// </summary>
            public static readonly string NoUpgradePackageFound = "9ABF7456-28BD-4905-AF1C-2B44077F77C2";
            /// <summary>
            /// The second upgrade failure flag. It shares component, group and final argument with
            /// NoUpgradePackageFound.
            /// </summary>
            public static readonly string NotEnoughMemoryForUpgrade = "B26C8D31-1D3F-41D9-A45D-4C1A061AD6C0";
            /// <summary>
            /// The third upgrade failure flag in the Error group.
            /// </summary>
            public static readonly string UpgradeNotCompatible = "D64B326D-1065-4E27-881E-530E9F12BD66";
            /// <summary>
            /// Its descriptor is owned by PerMainAndApps in DisplayPreferences, together with
            /// MeasurementUnit.
            /// </summary>
            public static readonly string ChangePrinterLanguage = "3F851DF0-240F-4B2A-B93B-33B36DD5AE1E";
            /// <summary>
            /// Names with a leading digit cannot start with "2.4", so the decimal point is written
            /// as an underscore.
            /// </summary>
            public static readonly string Enable2_4GHzNetwork = "8E068BB8-D06A-467E-870F-BADB1897B83F";
            /// <summary>
            /// The 5 GHz counterpart of Enable2_4GHzNetwork. Both descriptor fields have no
            /// initializer in this file.
            /// </summary>
            public static readonly string Enable5GHzNetwork = "9B02EB7F-A5E8-4A5B-8F26-0FA876B57BF2";
            /// <summary>
            /// Used by SsidIs2_4GhzNetwork, whose field name uses a lowercase "hz".
            /// </summary>
            public static readonly string Is2_4GHzNetwork = "A788347E-E796-4509-A007-2867FA55B6C3";
            /// <summary>
            /// Its descriptor field is SsidIs5GhzNetwork, with the same lowercase "hz" as
            /// SsidIs2_4GhzNetwork.
            /// </summary>
            public static readonly string Is5GHzNetwork = "F6B49640-9231-4998-A6ED-16AB82769CD4";
            /// <summary>
            /// SetEnableJobLoggingAsync passes the caller's choice to the service's
            /// SetEnableJobLogging. Its descriptor is the one built with JobHandler.
            /// </summary>
            public static readonly string EnableJobLogging = "528AFF04-FC90-4F51-AF4A-FBFC5375D423";

        }
        /// <summary>
        /// Ready-made descriptors, each combining a display name, component ID, group ID, property
        /// ID and a final flag. Fields without an initializer hold the default value of
        /// PICLProperty until they are assigned.
        /// </summary>
        public struct ConstPICLProperties
        {
            /// <summary>
            /// Adapter1 through Adapter2SubmitConfig are plain static fields, not readonly, so they
            /// can be assigned and reassigned at runtime.
            /// </summary>
            public static PICLProperty Adapter1MacAddress;
            /// <summary>
            /// Has no initializer. Any lookup through it depends on what code stores here before
            /// ValueOf runs.
            /// </summary>
            public static PICLProperty Adapter1IpAddress;
            /// <summary>
            /// The adapter 1 DHCP descriptor field, declared without a value like every field in
            /// this block.
            /// </summary>
            public static PICLProperty Adapter1IsDhcpEnabled;
            /// <summary>
            /// Refresh reads this first. The exact text "true" swaps the MAC sources, so
            /// Adapter2MacAddress becomes the Ethernet MAC and Adapter1MacAddress the Wi-Fi MAC.
            /// Any other value keeps adapter 1 as Ethernet.
            /// </summary>
            public static PICLProperty Adapter1IsWireless;
            /// <summary>
            /// The adapter 1 gateway descriptor field. It holds the default until assigned.
            /// </summary>
            public static PICLProperty Adapter1Gateway;
            /// <summary>
            /// The adapter 1 subnet mask descriptor field, declared next to the gateway field.
            /// </summary>
            public static PICLProperty Adapter1SubnetMask;
            /// <summary>
            /// The adapter 1 SSID descriptor field. AllSsids reads the whole SSID group instead.
            /// </summary>
            public static PICLProperty Adapter1Ssid;
            /// <summary>
            /// The adapter 1 wireless enable descriptor field. The whole-network
            /// EnableWirelessNetwork ID is declared in the ID table.
            /// </summary>
            public static PICLProperty Adapter1EnableWirelessNetwork;
            /// <summary>
            /// The adapter 1 wireless firmware descriptor field. The status page's WiFiVersion does
            /// not come from it.
            /// </summary>
            public static PICLProperty Adapter1WirelessFirmwareVersion;
            /// <summary>
            /// The adapter 1 connection descriptor field, separate from the session state Refresh
            /// shows.
            /// </summary>
            public static PICLProperty Adapter1IsConnected;
            /// <summary>
            /// The adapter 1 submit descriptor field. Adapter2SubmitConfig closes the adapter 2
            /// block below.
            /// </summary>
            public static PICLProperty Adapter1SubmitConfig;
            /// <summary>
            /// Shown as EthernetMacAddress when Adapter1IsWireless reads "true", and as
            /// WifiMacAddress otherwise.
            /// </summary>
            public static PICLProperty Adapter2MacAddress;
            /// <summary>
            /// The adapter 2 address descriptor field, mirroring Adapter1IpAddress.
            /// </summary>
            public static PICLProperty Adapter2IpAddress;
            /// <summary>
            /// Mirrors Adapter1IsDhcpEnabled for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2IsDhcpEnabled;
            /// <summary>
            /// Refresh decides the MAC sources from the adapter 1 flag only. This field does not
            /// enter that choice.
            /// </summary>
            public static PICLProperty Adapter2IsWireless;
            /// <summary>
            /// Mirrors Adapter1Gateway for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2Gateway;
            /// <summary>
            /// Mirrors Adapter1SubnetMask for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2SubnetMask;
            /// <summary>
            /// Mirrors Adapter1Ssid for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2Ssid;
            /// <summary>
            /// Mirrors Adapter1EnableWirelessNetwork for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2EnableWirelessNetwork;
            /// <summary>
            /// Mirrors Adapter1WirelessFirmwareVersion for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2WirelessFirmwareVersion;
            /// <summary>
            /// Mirrors Adapter1IsConnected for the second adapter.
            /// </summary>
            public static PICLProperty Adapter2IsConnected;
            /// <summary>
            /// The last mutable adapter field. The SSID fields that follow also lack initializers.
            /// </summary>
            public static PICLProperty Adapter2SubmitConfig;
            /// <summary>
            /// The Ssid descriptors have no initializer here; each holds the default value until it
            /// is assigned.
            /// </summary>
            public static PICLProperty SsidAuthentication;
            /// <summary>
            /// Declared next to SsidAuthentication and keeps its default until assigned.
            /// </summary>
            public static PICLProperty SsidEncryption;
            /// <summary>
            /// The Ssid-prefixed enterprise flag. IsEnterpriseNetwork below has the same ID name
            /// without the prefix.
            /// </summary>
            public static PICLProperty SsidIsEnterpriseNetwork;
            /// <summary>
            /// Spelled with a lowercase "hz", while the ID it is named for is Is2_4GHzNetwork.
            /// </summary>
            public static PICLProperty SsidIs2_4GhzNetwork;
            /// <summary>
            /// The 5 GHz counterpart, with the same lowercase "hz" spelling.
            /// </summary>
            public static PICLProperty SsidIs5GhzNetwork;
            /// <summary>
            /// Shares its name with an ID in ConstPICLPropertyIds. It stays at its default until
            /// assigned.
            /// </summary>
            public static PICLProperty Authentication;
            /// <summary>
            /// Also shares its name with an ID, and also has no initializer.
            /// </summary>
            public static PICLProperty Encryption;
            /// <summary>
            /// The unprefixed enterprise flag, declared next to SsidIsEnterpriseNetwork above.
            /// </summary>
            public static PICLProperty IsEnterpriseNetwork;
            /// <summary>
            /// One of three file name descriptor fields, none of them initialized here.
            /// </summary>
            public static PICLProperty ServerCertificateFileName;
            /// <summary>
            /// The client certificate counterpart of ServerCertificateFileName.
            /// </summary>
            public static PICLProperty ClientCertificateFileName;
            /// <summary>
            /// The key file descriptor field, the third of the group.
            /// </summary>
            public static PICLProperty ClientKeyFileName;
            /// <summary>
            /// Declared with the other enterprise-network descriptor fields and holds its default
            /// until assigned.
            /// </summary>
            public static PICLProperty ExtensibleAuthenticationProtocol;
            /// <summary>
            /// Like its neighbours, a mutable field without an initializer.
            /// </summary>
            public static PICLProperty KeyInPlainText;
            /// <summary>
            /// The EAP user name descriptor field. Its ID keeps the same uppercase EAP prefix.
            /// </summary>
            public static PICLProperty EAPUserName;
            /// <summary>
            /// The scan request descriptor field. ScanComplete on the next line is its partner.
            /// </summary>
            public static PICLProperty SubmitScan;
            /// <summary>
            /// The scan result descriptor field, declared without a value.
            /// </summary>
            public static PICLProperty ScanComplete;
            /// <summary>
            /// The field name is spelled "Wirelss"; references must use this exact spelling.
            /// </summary>
            public static PICLProperty EnableWirelssNetworkComplete;
            /// <summary>
            /// Also spelled "Wirelss"; references must use this exact spelling.
            /// </summary>
            public static PICLProperty SubmitWirelssConfig;
            /// <summary>
            /// Named exactly like its ID, unlike the two "Wirelss" fields just above.
            /// </summary>
            public static PICLProperty WirelessConnectionStatus;
            /// <summary>
            /// The wireless disconnect descriptor field, mutable and uninitialized.
            /// </summary>
            public static PICLProperty DisconnectWirelessNetwork;
            /// <summary>
            /// The 2.4 GHz enable descriptor field, with the same underscore for the decimal point
            /// as its ID.
            /// </summary>
            public static PICLProperty Enable2_4GHzNetwork;
            /// <summary>
            /// The 5 GHz enable descriptor field, declared next to its 2.4 GHz counterpart.
            /// </summary>
            public static PICLProperty Enable5GHzNetwork;
            /// <summary>
            /// Refresh sets SettingsLocked by comparing ValueOf on whatever this field holds with
            /// "true". While it holds its default, the result depends on how the latest responses
            /// match that default.
            /// </summary>
            public static PICLProperty UserEditableSettingsLock;
            /// <summary>
            /// The password input descriptor field. It is mutable like the others in this block.
            /// </summary>
            public static PICLProperty PasswordInputToValidate;
            /// <summary>
            /// The password result descriptor field, paired with the input field above.
            /// </summary>
            public static PICLProperty PasswordIsValid;
            /// <summary>
            /// The passcode input descriptor field. Its partner is RecoveryPasscodeIsValid.
            /// </summary>
            public static PICLProperty PasscodeInputToValidate;
            /// <summary>
            /// The last mutable descriptor field. Every descriptor after it is static readonly and
            /// initialized in place.
            /// </summary>
            public static PICLProperty RecoveryPasscodeIsValid;

            /// <summary>
            /// Static initializers run in textual order within this struct. These descriptors only
            /// read fields of other nested types, so their order here does not affect their values.
            /// A descriptor that read another descriptor in this struct would need to come after
            /// it.
            /// </summary>
            public static readonly PICLProperty SubstratePartNumber = new PICLProperty("Substrate Part Number",
                                                                                 Constants.PICLComponentIds.FirmwareDriver,
                                                                                 Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                                 Constants.ConstPICLPropertyIds.SubstratePartNumber,
                                                                                 true);

            /// <summary>
            /// Same component, group and final argument as SubstratePartNumber. ShowSupply reads it
            /// next to SubstrateHeight.
            /// </summary>
            public static readonly PICLProperty SubstrateWidth = new PICLProperty("Substrate Width",
                                                                                 Constants.PICLComponentIds.FirmwareDriver,
                                                                                 Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                                 Constants.ConstPICLPropertyIds.SubstrateWidth,
                                                                                 true);

            /// <summary>
            /// Paired with SubstrateWidth. Both must parse as integers for SupplyDimensions to be
            /// set.
            /// </summary>
            public static readonly PICLProperty SubstrateHeight = new PICLProperty("Substrate Height",
                                                                                 Constants.PICLComponentIds.FirmwareDriver,
                                                                                 Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                                 Constants.ConstPICLPropertyIds.SubstrateHeight,
                                                                                 true);

            /// <summary>
            /// The last SubstratePrinterProperties descriptor that ShowSupply reads. Both
            /// SupplyRemaining and SupplyRemainingText come from it.
            /// </summary>
            public static readonly PICLProperty SubstrateRemainingPercent = new PICLProperty("Substrate Remaining Percent",
                                                                                 Constants.PICLComponentIds.FirmwareDriver,
                                                                                 Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                                 Constants.ConstPICLPropertyIds.SubstrateRemainingPercent,
                                                                                 true);

            /// <summary>
            /// Uses the Error group, not SubstratePrinterProperties, although it is owned by
            /// FirmwareDriver.
            /// </summary>
            public static readonly PICLProperty SubstrateIsInvalid = new PICLProperty("Substrate Is Invalid",
                                                                                 Constants.PICLComponentIds.FirmwareDriver,
                                                                                 Constants.PICLGroupIds.Error,
                                                                                 Constants.ConstPICLPropertyIds.SubstrateIsInvalid,
                                                                                 true);

            /// <summary>
            /// The UserError descriptors all share PerMainAndApps and the UserError group, and
            /// differ only in property ID and display name.
            /// </summary>
            public static readonly PICLProperty DisplayedErrorSeverity = new PICLProperty("Displayed Error Severity", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.DisplayedErrorSeverity,
                                                                            true);

            /// <summary>
            /// The body descriptor ShowMessage reads into Message.
            /// </summary>
            public static readonly PICLProperty DisplayedErrorBody = new PICLProperty("Displayed Error Body", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.DisplayedErrorBody,
                                                                            true);

            /// <summary>
            /// The remedy descriptor ShowMessage reads into RemedyExplanationMessage.
            /// </summary>
            public static readonly PICLProperty DisplayedErrorRemedy = new PICLProperty("Displayed Error Remedy", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.DisplayedErrorRemedy,
                                                                            true);

            /// <summary>
            /// The descriptor whose empty or null value ShowMessage treats as "no message".
            /// </summary>
            public static readonly PICLProperty DisplayedErrorTitle = new PICLProperty("Displayed Error Title", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.DisplayedErrorTitle,
                                                                            true);

            /// <summary>
            /// The short title descriptor, built like the four above it with the final argument
            /// true.
            /// </summary>
            public static readonly PICLProperty DisplayedErrorShortTitle = new PICLProperty("Displayed Error Short Title", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.DisplayedErrorShortTitle,
                                                                            true);

            /// <summary>
            /// OkButtonActive has the last argument true, while OkButtonAcknowledged just below has
            /// false.
            /// </summary>
            public static readonly PICLProperty OkButtonActive = new PICLProperty("OK Button Active",
                                                                            Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.OkButtonActive, true);

            /// <summary>
            /// Same component and group as OkButtonActive; only the property ID and the final flag
            /// differ.
            /// </summary>
            public static readonly PICLProperty OkButtonAcknowledged = new PICLProperty("OK Button Acknowledged", Constants.PICLComponentIds.PerMainAndApps,
                                                                            Constants.PICLGroupIds.UserError,
                                                                            Constants.ConstPICLPropertyIds.OkButtonAcknowledged, false);
            /// <summary>
            /// The product-info properties below are placed in the ProductInfo group, except
            /// PrinterNetworkIdentifier, which is in General.
            /// </summary>
            public static readonly PICLProperty FirmwareVersion = new PICLProperty(
                                                                            "Firmware Version",
                                                                            Constants.PICLComponentIds.FirmwareDriver,
                                                                            Constants.PICLGroupIds.ProductInfo,
                                                                            Constants.ConstPICLPropertyIds.FirmwareVersion,
                                                                            true);

            /// <summary>
            /// The field name differs from the property ID name YBFileJsonRevision.
            /// </summary>
            public static readonly PICLProperty FileRevisionLabelLibrary = new PICLProperty(
                                                                                "YB File Json Revision",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                                Constants.ConstPICLPropertyIds.YBFileJsonRevision,
                                                                                false);

            /// <summary>
            /// Sits in SubstratePrinterProperties under FirmwareDriver with the final argument
            /// false, like FileRevisionLabelLibrary above.
            /// </summary>
            public static readonly PICLProperty FileUpdateNewYBdata = new PICLProperty(
                                                                "File Update new YB data",
                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                Constants.PICLGroupIds.SubstratePrinterProperties,
                                                                Constants.ConstPICLPropertyIds.FileUpdateNewYBdata,
                                                                false);

            /// <summary>
            /// Its final argument is false, while FirmwareVersion above has true.
            /// </summary>
            public static readonly PICLProperty PrinterSerialNumber = new PICLProperty(
                                                                                "Printer Serial Number",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.ProductInfo,
                                                                                Constants.ConstPICLPropertyIds.PrinterSerialNumber,
                                                                                false);

            /// <summary>
            /// Placed in General, unlike the ProductInfo descriptors around it.
            /// </summary>
            public static readonly PICLProperty PrinterNetworkIdentifier = new PICLProperty(
                                                                                "Printer Network Identifier",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.PrinterNetworkIdentifier,
                                                                                false);

            /// <summary>
            /// Uses the Location property ID, so a search for "PrinterLocation" in the ID table
            /// finds nothing.
            /// </summary>
            public static readonly PICLProperty PrinterLocation = new PICLProperty(
                                                                                "Printer Location",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.ProductInfo,
                                                                                Constants.ConstPICLPropertyIds.Location,
                                                                                false);

            /// <summary>
            /// The display name gives the unit as mils, thousandths of an inch, so 100 means 0.1
            /// inch.
            /// </summary>
            public static readonly PICLProperty TearOffAdjust = new PICLProperty(
                                                                                "User Tear Off Adjustment [mils]",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                            Constants.PICLGroupIds.General,
                                            Constants.ConstPICLPropertyIds.TearOffAdjust,
                                            true);

            /// <summary>
            /// Max and Min are separate properties from TearOffAdjust itself, and are addressed the
            /// same way.
            /// </summary>
            public static readonly PICLProperty TearOffAdjustMax = new PICLProperty(
                                                                                "User Tear Off Adjustment Max [mils]",
                                                                            Constants.PICLComponentIds.FirmwareDriver,
                                            Constants.PICLGroupIds.General,
                                            Constants.ConstPICLPropertyIds.TearOffAdjustMax,
                                            true);

            /// <summary>
            /// Built the same way as TearOffAdjustMax, and also in mils.
            /// </summary>
            public static readonly PICLProperty TearOffAdjustMin = new PICLProperty(
                                                                                "User Tear Off Adjustment Min [mils]",
                                                                            Constants.PICLComponentIds.FirmwareDriver,
                                            Constants.PICLGroupIds.General,
                                            Constants.ConstPICLPropertyIds.TearOffAdjustMin,
                                            true);

            /// <summary>
            /// Offsets are in mils, like the tear-off values; 1000 equals one inch.
            /// </summary>
            public static readonly PICLProperty UserXOffset = new PICLProperty(
                                                                                "User X Offset [mils]",
                                                                            Constants.PICLComponentIds.FirmwareDriver,
                                            Constants.PICLGroupIds.General,
                                            Constants.ConstPICLPropertyIds.UserXOffset,
                                            true);

            /// <summary>
            /// The vertical offset descriptor, built like UserXOffset with the final argument true.
            /// </summary>
            public static readonly PICLProperty UserYOffset = new PICLProperty(
                                                                                "User Y offset [mils]",
                                                                            Constants.PICLComponentIds.FirmwareDriver,
                                            Constants.PICLGroupIds.General,
                                            Constants.ConstPICLPropertyIds.UserYOffset,
                                            true);

            /// <summary>
            /// Owned by PerMainAndApps in DisplayPreferences with the final argument true, unlike
            /// ChangePrinterLanguage in the same group.
            /// </summary>
            public static readonly PICLProperty MeasurementUnit = new PICLProperty(
                                                                                "Measurement Unit",
                                                                                Constants.PICLComponentIds.PerMainAndApps,
                                                                                Constants.PICLGroupIds.DisplayPreferences,
                                                                                Constants.ConstPICLPropertyIds.MeasurementUnit,
                                                                                true);

            /// <summary>
            /// The value is in hundredths of a percent, so 250 means 2.5 percent.
            /// </summary>
            public static readonly PICLProperty UserDensityAdjustment = new PICLProperty(
                                                                                "User Density Adjustment in hundreths of percent",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.PrintEnergy,
                                                                                Constants.ConstPICLPropertyIds.UserDensityAdjustment,
                                                                                true);

            /// <summary>
            /// The FirmwareDriver rotation setting in PrintOperations, built with the final
            /// argument true.
            /// </summary>
            public static readonly PICLProperty RotatePage = new PICLProperty(
                                                                                "Rotate Page",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.RotatePage,
                                                                                true);

            /// <summary>
            /// Owned by ZplHost, while RotatePage above is owned by FirmwareDriver, although both
            /// are in PrintOperations.
            /// </summary>
            public static readonly PICLProperty ZplLandscapeMode = new PICLProperty(
                                                                                "ZplLandscapeMode",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplLandscapeMode,
                                                                                true);

            /// <summary>
            /// IdentifyPrinter and TriggerSystemReboot are addressed like any other property:
            /// component, group and ID.
            /// </summary>
            public static readonly PICLProperty IdentifyPrinter = new PICLProperty(
                                                                                "Identify Printer",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.IdentifyPrinter,
                                                                                false);

            /// <summary>
            /// Built like IdentifyPrinter, with only the property ID and display name changed.
            /// </summary>
            public static readonly PICLProperty TriggerSystemReboot = new PICLProperty(
                                                                                "Trigger System Reboot",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.TriggerSystemReboot,
                                                                                false);

            /// <summary>
            /// Owned by ZplHost in PrintOperations with the final argument false, like
            /// ZplPrintConfigurationLabel.
            /// </summary>
            public static readonly PICLProperty SalesDemoLabel =
                                                                     new PICLProperty(
                                                                                "Sales Demo Label",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.SalesDemoLabel,
                                                                                false);

            /// <summary>
            /// Shares PerMainAndApps and DisplayPreferences with MeasurementUnit, but has the final
            /// argument false.
            /// </summary>
            public static readonly PICLProperty ChangePrinterLanguage = new PICLProperty(
                                                                                "Change Printer Language",
                                                                                Constants.PICLComponentIds.PerMainAndApps,
                                                                                Constants.PICLGroupIds.DisplayPreferences,
                                                                                Constants.ConstPICLPropertyIds.ChangePrinterLanguage,
                                                                                false);

            /// <summary>
            /// The first of the two AnalyticsLifetime descriptors.
            /// </summary>
            public static readonly PICLProperty LifetimeFeetPrinted = new PICLProperty(
                                                                                "Lifetime Feet Printed",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.AnalyticsLifetime,
                                                                                Constants.ConstPICLPropertyIds.LifetimeFeetPrinted,
                                                                                false);

            /// <summary>
            /// The second AnalyticsLifetime descriptor, built exactly like LifetimeFeetPrinted
            /// apart from its ID and name.
            /// </summary>
            public static readonly PICLProperty LifetimeLabelsPrinted = new PICLProperty(
                                                                                "Lifetime Labels Printed",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.AnalyticsLifetime,
                                                                                Constants.ConstPICLPropertyIds.LifetimeLabelsPrinted,
                                                                                false);

            /// <summary>
            /// Passes null as the property ID, so only the component and group identify this
            /// descriptor.
            /// </summary>
            public static readonly PICLProperty AllAdapters = new PICLProperty(
                                                                                "All Adapters",
                                                                                Constants.PICLComponentIds.NetworkConfigManager,
                                                                                Constants.PICLGroupIds.AllAdaptersGroup,
                                                                                null,
                                                                                false);

            /// <summary>
            /// Null property ID here as well; it addresses the SSID group as a whole.
            /// </summary>
            public static readonly PICLProperty AllSsids = new PICLProperty(
                                                                                "All SSIDs",
                                                                                Constants.PICLComponentIds.NetworkConfigManager,
                                                                                Constants.PICLGroupIds.AllSsidGroup,
                                                                                null,
                                                                                false);

            /// <summary>
            /// Owned by NetworkConfigManager in the General group.
            /// </summary>
            public static readonly PICLProperty CertificateStore = new PICLProperty(
                                                                                "Certificate Store",
                                                                                Constants.PICLComponentIds.NetworkConfigManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.CertificateStore,
                                                                                false);

            /// <summary>
            /// Owned by NetworkConfigManager in General. Refresh reads it into
            /// WirelessAdapterFound.
            /// </summary>
            public static readonly PICLProperty WirelessAdapterFound = new PICLProperty(
                                                                                "Wireless Adapter Found",
                                                                                Constants.PICLComponentIds.NetworkConfigManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.WirelessAdapterFound,
                                                                                false);

            /// <summary>
            /// Owned by NetworkConfigManager but placed in PrintOperations.
            /// </summary>
            public static readonly PICLProperty PortNumber = new PICLProperty(
                                                                                "Print Job Request Port Number",
                                                                                Constants.PICLComponentIds.NetworkConfigManager,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.PortNumber,
                                                                                false);

            /// <summary>
            /// The display name gives the expected field order: day, month, year, hours, minutes,
            /// seconds.
            /// </summary>
            public static readonly PICLProperty SetTime = new PICLProperty(
                                                                                "Set Time [dd:mm:yyyy:HH:MM:SS]",
                                                                                Constants.PICLComponentIds.SystemManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.SetTime,
                                                                                false);

            /// <summary>
            /// Shares SystemManager and General with SetTime, but has its own property ID and the
            /// final flag true.
            /// </summary>
            public static readonly PICLProperty SystemTime = new PICLProperty(
                                                                                "System Time",
                                                                                Constants.PICLComponentIds.SystemManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.SystemTime,
                                                                                true);

            /// <summary>
            /// Shares SystemManager and General with SetTime and SystemTime.
            /// </summary>
            public static readonly PICLProperty TimeZone = new PICLProperty(
                                                                                "Time Zone",
                                                                                Constants.PICLComponentIds.SystemManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.TimeZone,
                                                                                true);

            /// <summary>
            /// The first ZplHost descriptor in this block, built with the final argument false.
            /// </summary>
            public static readonly PICLProperty ZplPrintConfigurationLabel = new PICLProperty(
                                                                                "ZPL Print Configuration Label",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplPrintConfigurationLabel,
                                                                                false);
            /// <summary>
            /// The ZPL descriptors from here down share ZplHost and PrintOperations, and differ
            /// only by property ID.
            /// </summary>
            public static readonly PICLProperty ZplEmulatedDpi = new PICLProperty(
                                                                                "ZPL Emulated Dpi",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplEmulatedDpi,
                                                                                false);

            /// <summary>
            /// Differs from ZplEmulatedDpi only in display name and property ID.
            /// </summary>
            public static readonly PICLProperty ZplControlPrefix = new PICLProperty(
                                                                                "Zpl Control Prefix",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplControlPrefix,
                                                                                false);

            /// <summary>
            /// Built with the same component, group and final argument as the two ZPL descriptors
            /// above.
            /// </summary>
            public static readonly PICLProperty ZplDelimiterCharacter = new PICLProperty(
                                                                                "Zpl Delimiter Character",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplDelimiterCharacter,
                                                                                false);
            /// <summary>
            /// The last ZPL setting descriptor in this block.
            /// </summary>
            public static readonly PICLProperty ZplFormatPrefix = new PICLProperty(
                                                                                "Zpl Format Prefix",
                                                                                Constants.PICLComponentIds.ZplHost,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.ZplFormatPrefix,
                                                                                false);

            /// <summary>
            /// The Bluetooth descriptors from here down use BluetoothDriver, except
            /// BluetoothButtonEnabled, which uses FirmwareDriver.
            /// </summary>
            public static readonly PICLProperty BleMacAddress = new PICLProperty(
                                                                                "BLE Mac Address",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BLEMacAddress,
                                                                                false);

            /// <summary>
            /// Same component, group and final argument as BleMacAddress.
            /// </summary>
            public static readonly PICLProperty IsBluetoothEnabled = new PICLProperty(
                                                                                "Bluetooth Enabled",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.IsBluetoothEnabled,
                                                                                false);

            /// <summary>
            /// Refresh reads this descriptor into BluetoothVersionNumber.
            /// </summary>
            public static readonly PICLProperty BluetoothVersion = new PICLProperty(
                                                                                "Bluetooth Module FW version",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BluetoothVersion,
                                                                                false);        

            /// <summary>
            /// The first of the three ownership descriptors under BluetoothDriver.
            /// </summary>
            public static readonly PICLProperty BluetoothIsOwned = new PICLProperty(
                                                                                "Bluetooth Is Owned",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BluetoothIsOwned,
                                                                                false);

            /// <summary>
            /// Built like BluetoothIsOwned, with a different ID and display name.
            /// </summary>
            public static readonly PICLProperty BluetoothSetOwner = new PICLProperty(
                                                                                "Bluetooth Set Owner",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BluetoothSetOwner,
                                                                                false);

            /// <summary>
            /// The third ownership descriptor, and the last one owned by BluetoothDriver.
            /// </summary>
            public static readonly PICLProperty BluetoothTriggerForgetOwner = new PICLProperty(
                                                                                "Bluetooth Trigger Forget Owner",
                                                                                Constants.PICLComponentIds.BluetoothDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BluetoothTriggerForgetOwner,
                                                                                false);

            /// <summary>
            /// Owned by FirmwareDriver although it sits in the Bluetooth group.
            /// </summary>
            public static readonly PICLProperty BluetoothButtonEnabled = new PICLProperty(
                                                                                "Bluetooth Button Enabled",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.Bluetooth,
                                                                                Constants.ConstPICLPropertyIds.BluetoothButtonEnabled,
                                                                                false);

            /// <summary>
            /// Placed in LocallyStoredPreferences under PerMainAndApps.
            /// </summary>
            public static readonly PICLProperty IsUsbConnected = new PICLProperty(
                                                                                "Is USB Connected",
                                                                                Constants.PICLComponentIds.PerMainAndApps,
                                                                                Constants.PICLGroupIds.LocallyStoredPreferences,
                                                                                Constants.ConstPICLPropertyIds.IsUsbConnected,
                                                                                false);

            /// <summary>
            /// Read by Refresh to set PrintingIsStopped and the pause or resume button.
            /// </summary>
            public static readonly PICLProperty PrintingIsStopped = new PICLProperty(
                                                                                "Printing Is Stopped",
                                                                                Constants.PICLComponentIds.FirmwareDriver,
                                                                                Constants.PICLGroupIds.PrintOperations,
                                                                                Constants.ConstPICLPropertyIds.PrintingIsStopped,
                                                                                false);

            /// <summary>
            /// The display name differs from the field name.
            /// </summary>
            public static readonly PICLProperty UsbMassStorageEnabled = new PICLProperty(
                                                                                "External USB Available",
                                                                                Constants.PICLComponentIds.SystemManager,
                                                                                Constants.PICLGroupIds.General,
                                                                                Constants.ConstPICLPropertyIds.UsbMassStorageEnabled,
                                                                                false);

            /// <summary>
            /// Null property ID; it addresses the AllInterfaces group as a whole.
            /// </summary>
            public static readonly PICLProperty AllInterfaces = new PICLProperty(
                                                                               "All Interfaces",
                                                                               Constants.PICLComponentIds.SystemManager,
                                                                               Constants.PICLGroupIds.AllInterfaces,
                                                                               null,
                                                                               false);

            /// <summary>
            /// Owned by SystemManager in General, not in the AllInterfaces group that the
            /// descriptor above addresses.
            /// </summary>
            public static readonly PICLProperty AddInterface = new PICLProperty(
                                                                               "Add Interface",
                                                                               Constants.PICLComponentIds.SystemManager,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.AddInterface,
                                                                               false);

            /// <summary>
            /// Shares SystemManager and General with the two admin password descriptors around it.
            /// </summary>
            public static readonly PICLProperty AdminPasswordEnabled = new PICLProperty(
                                                                               "Admin Password Enabled",
                                                                               Constants.PICLComponentIds.SystemManager,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.AdminPasswordEnabled,
                                                                               false);

            /// <summary>
            /// Its property ID string equals AdministratorPassword, so it addresses the same
            /// property.
            /// </summary>
            public static readonly PICLProperty ClearTextAdminPassword = new PICLProperty(
                                                                               "Clear Text Admin Password",
                                                                               Constants.PICLComponentIds.SystemManager,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.ClearTextAdminPassword,
                                                                               false);

            /// <summary>
            /// The display text here matches the CertificateStore descriptor, so only the property
            /// ID tells these apart.
            /// </summary>
            public static readonly PICLProperty ConfigFileName = new PICLProperty(
                                                                               "Certificate Store",
                                                                               Constants.PICLComponentIds.FirmwareDriver,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.ConfigFileName,
                                                                               false);

            /// <summary>
            /// Shares the "Certificate Store" display text with ConfigFileName, so its property ID
            /// is what identifies it.
            /// </summary>
            public static readonly PICLProperty ConfigFileUpdateAvailable = new PICLProperty(
                                                                               "Certificate Store",
                                                                               Constants.PICLComponentIds.FirmwareDriver,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.ConfigFileUpdateAvailable,
                                                                               false);

            /// <summary>
            /// The third descriptor with the "Certificate Store" display text and FirmwareDriver as
            /// owner.
            /// </summary>
            public static readonly PICLProperty ConfigFileImportError = new PICLProperty(
                                                                               "Certificate Store",
                                                                               Constants.PICLComponentIds.FirmwareDriver,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.ConfigFileImportError,
                                                                               false);
            
            /// <summary>
            /// The upgrade descriptors from here down use UpgradeLauncher. The first four are in
            /// UpgradeOperations, and the three failure flags are in Error.
            /// </summary>
            public static readonly PICLProperty UpgradeInProgress = new PICLProperty(
                                                                               "Upgrade In Progress",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.UpgradeOperations,
                                                                               Constants.ConstPICLPropertyIds.UpgradeInProgress,
                                                                               false);

            /// <summary>
            /// The second UpgradeOperations descriptor. Its display name writes the file name as
            /// "Header.Json".
            /// </summary>
            public static readonly PICLProperty UpgradeHeaderJson = new PICLProperty(
                                                                               "Upgrade Header.Json",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.UpgradeOperations,
                                                                               Constants.ConstPICLPropertyIds.UpgradeHeaderJson,
                                                                               false);
            /// <summary>
            /// The third UpgradeOperations descriptor, built like the two above it.
            /// </summary>
            public static readonly PICLProperty UpgradeProcessCheck = new PICLProperty(
                                                                               "Upgrade Process Check",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.UpgradeOperations,
                                                                               Constants.ConstPICLPropertyIds.UpgradeProcessCheck,
                                                                               false);
            /// <summary>
            /// The fourth and last descriptor in UpgradeOperations.
            /// </summary>
            public static readonly PICLProperty TriggerFirmwareUpgrade = new PICLProperty(
                                                                               "Trigger Firmware Upgrade",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.UpgradeOperations,
                                                                               Constants.ConstPICLPropertyIds.TriggerFirmwareUpgrade,
                                                                               false);
            /// <summary>
            /// In the Error group, not UpgradeOperations.
            /// </summary>
            public static readonly PICLProperty NoUpgradePackageFound = new PICLProperty(
                                                                               "No Upgrade Package Found",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.Error,
                                                                               Constants.ConstPICLPropertyIds.NoUpgradePackageFound,
                                                                               false);
            /// <summary>
            /// The second upgrade failure flag in Error, built like NoUpgradePackageFound.
            /// </summary>
            public static readonly PICLProperty NotEnoughMemoryForUpgrade = new PICLProperty(
                                                                               "Not Enough Memory For Upgrade",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.Error,
                                                                               Constants.ConstPICLPropertyIds.NotEnoughMemoryForUpgrade,
                                                                               false);            
            /// <summary>
            /// The third and last upgrade failure flag in Error.
            /// </summary>
            public static readonly PICLProperty UpgradeNotCompatible = new PICLProperty(
                                                                               "Upgrade Not Compatible",
                                                                               Constants.PICLComponentIds.UpgradeLauncher,
                                                                               Constants.PICLGroupIds.Error,
                                                                               Constants.ConstPICLPropertyIds.UpgradeNotCompatible,
                                                                               false);

            /// <summary>
            /// The three user-file descriptors share HttpServer and General.
            /// </summary>
            public static readonly PICLProperty UserFilesFreeSpaceInBytes = new PICLProperty(
                                                                               "User Files Free Space In Bytes",
                                                                               Constants.PICLComponentIds.HttpServer,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.UserFilesFreeSpaceInBytes,
                                                                               false);

            /// <summary>
            /// The used-space descriptor, next to the free-space one above.
            /// </summary>
            public static readonly PICLProperty UserFilesUsedSpaceInBytes = new PICLProperty(
                                                                               "User Files Used Space In Bytes",
                                                                               Constants.PICLComponentIds.HttpServer,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.UserFilesUsedSpaceInBytes,
                                                                               false);

            /// <summary>
            /// The refresh descriptor for the user-file space, the last of the three HttpServer
            /// descriptors.
            /// </summary>
            public static readonly PICLProperty RefreshUserFilesSpace = new PICLProperty(
                                                                               "Refresh User Files Space",
                                                                               Constants.PICLComponentIds.HttpServer,
                                                                               Constants.PICLGroupIds.General,
                                                                               Constants.ConstPICLPropertyIds.RefreshUserFilesSpace, 
                                                                               false);
            /// <summary>
            /// The only descriptor owned by JobHandler.
            /// </summary>
            public static readonly PICLProperty EnableJobLogging = new PICLProperty(
                                                                               "Enable Job Logging",
                                                                               Constants.PICLComponentIds.JobHandler,
                                                                               Constants.PICLGroupIds.PrintOperations,
                                                                               Constants.ConstPICLPropertyIds.EnableJobLogging,
                                                                               false);
        }
    }
}
