using System.Runtime.Serialization;

namespace AppStoreServiceDtos;

/// <summary>
/// Flags values may be combined; for example, 3 means both Firmware and YB.
/// </summary>
[DataContract]
[Flags]
public enum UpdateType
{
    [EnumMember]
    Unknown = 0,
    [EnumMember]
    Firmware = 1,
    [EnumMember]
    YB = 2,
}

[Flags]
[DataContract]
public enum InstallMode
{
    [EnumMember]
    Unknown = 0
}

/// <summary>
/// One update the app store offers: the printer model it is for, what it updates (a package may
/// update both the firmware and the label library), their versions, and where the file is.
/// </summary>
[DataContract]
public class PrinterUpgradeInfoDto
{
    [DataMember]
    public string PrinterModel { get; set; }

    [DataMember]
    public UpdateType UpdateType { get; set; }

    [DataMember]
    public string FirmwareVersion { get; set; }

    [DataMember]
    public string LabelLibraryVersion { get; set; }

    [DataMember]
    public string FileLocation { get; set; }

    [DataMember]
    public long FileSize { get; set; }

    [DataMember]
    public string Hash { get; set; }
}
