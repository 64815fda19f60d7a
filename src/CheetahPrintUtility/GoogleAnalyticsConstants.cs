/*
 * Holds fixed analytics strings, grouped by region into device types, action events, event tags,
 * subtags and a super-event name. Each member is a const, so its value is copied into any assembly
 * that uses it at compile time, and a changed value reaches that assembly only after it is
 * rebuilt.
 */
namespace CheetahPrintUtility
{
    public static class GoogleAnalyticsConstants
    {
        #region Device Type values
        /// <summary>
        /// Values match the identifiers exactly, apart from the casing of "iOS".
        /// </summary>
        public const string Android = "Android";
        public const string iOS = "iOS";
        public const string Windows = "Windows";
        #endregion

        #region Action events
        public const string ZPLSettingsChanged = "ZPL Settings Changed";
        public const string DemoLabelPrinted = "Demo Label Printed";
        public const string DiagnosticsLabelPrinted = "Diagnostics Label Printed";
        public const string DateTimeSync = "Date Time Synced";
        public const string OptInPII = "Opts into PII";
        public const string OptOutPII = "Opts out of PII";
        public const string ManualConnection = "Manual Connection";
        public const string DisconnectedPrinter = "Disconnected Printer";
        public const string LogsExported = "Logs Exported";
        public const string LanguageChanged = "Language Changed";
        public const string PingPrinter = "Ping Printer";
        /// <summary>
        /// The value writes "Lifetime" as one word, even though the identifier capitalizes "Time".
        /// </summary>
        public const string LifeTimeInfo = "Lifetime Info";
        public const string ProtocolChanged = "Protocol Changed";
        public const string RawPortChanged = "Raw Port Changed";
        public const string BluetoothPasswordDisabled = "Bluetooth Password Disabled";
        public const string BluetoothSettingsUpdated = "Bluetooth Settings Updated";
        public const string PrinterSettingsChanged = "Printer Settings Changed";
        public const string USBPortSetting = "USB Port Setting";
        public const string DateTimeUpdated = "Date Time Updated";
        public const string PrinterSettingsExported = "Printer Settings Exported";
        public const string PrinterSettingsImported = "Printer Settings Imported";
        /// <summary>
        /// These four values use ". " to separate the update kind from how it was started ("Now" or
        /// "Browse"). The two "FW" values below have no such separator.
        /// </summary>
        public const string FirmwareUpdateNow = "Firmware Update. Now";
        public const string LabelLibraryUpdateNow = "Label Library Update. Now";
        public const string FirmwareUpdateBrowse = "Firmware Update. Browse";
        /// <summary>
        /// The identifier leaves out "Update", but the value includes it.
        /// </summary>
        public const string LabelLibraryBrowse = "Label Library Update. Browse";
        public const string FirmwareNotEnoughMemory = "FW Update. Not enough memory";
        public const string FirmwareUpdateToOldVersion = "FW Update tried to old version";
        public const string PrinterRestart = "Printer Restart";
        public const string PausePrinter = "Printer Paused";
        public const string ResumePrinter = "Printer Resumed";
        public const string FontUploaded = "Font Uploaded";
        public const string FileUploaded = "File Uploaded";
        public const string CertificateUploaded = "Certificate Uploaded";
        #endregion

        #region Event tags
        public const string SerialNumber = "Serial Number";
        public const string LoadedSupply = "Loaded Supply";
        public const string ConnectionType = "Connection Type";
        /// <summary>
        /// The identifier ends in "Message", but the value is only "Printer Status".
        /// </summary>
        public const string PrinterStatusMessage = "Printer Status";
        public const string SupplyRemaining = "Supply Remaining";
        public const string SupplyRemainingPercentage = "Supply Remaining Percentage";
        public const string HasWirelessAdapter = "Has Wireless Adapter";
        public const string WifiVersion = "Wifi Version";
        public const string FirmwareVersion = "Firmware Version";
        public const string WifiConnected = "Wifi Connected";
        public const string WifiAuthenticationChanged = "Wifi Auth Changed";
        public const string WifiSecurityChanged = "Wifi Security Changed";
        public const string WifiBandChanged = "Wifi Band Changed";
        public const string ServerCertificateChanged = "Server Cert Changed";
        public const string ClientCertificateChanged = "Client Cert Changed";
        public const string ClientKeyChanged = "Client Key Changed";
        public const string DisconnectWifi = "Disconnect Wifi";
        public const string PrinterPassword = "Printer Password";
        public const string RecoverPrinterPassword = "Recover Password";
        public const string DataCaptureStarted = "Data Capture Started";
        #endregion

        #region Event subtags
        /// <summary>
        /// These subtag values are generic words. They are tied to ManualConnection and PingPrinter
        /// only by their identifiers, so comparing by value alone cannot tell which event they
        /// belong to.
        /// </summary>
        public const string ManualConnectionSuccessful = "Successful";
        public const string ManualConnectionFailed = "Failed";
        public const string PingPrinterImportPage = "Import Page";
        public const string PingPrinterMainPage = "Main Page";
        #endregion

        #region Super events
        /// <summary>
        /// Unlike the other values, this one has no space between its words.
        /// </summary>
        public const string PrinterConnectedSuperEvent = "PrinterConnected";
        #endregion
    }
}
