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
