using System.Text.Json.Serialization;

namespace GARVARO.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// Addresses one printer property (or, with a null property id, a whole group) by the
    /// component that owns it, its group and its id. IsSubscribed marks the properties the
    /// session subscribes to once connected, so the printer pushes their changes.
    /// </summary>
    public struct PICLProperty
    {
        [JsonConstructor]
        public PICLProperty(string name, string componentId, string groupId, string propertyId, bool isSubscribed)
        {
            Name = name;
            ComponentId = componentId;
            GroupId = groupId;
            PropertyId = propertyId;
            IsSubscribed = isSubscribed;
        }

        public string Name { get; }
        public string ComponentId { get; }
        public string GroupId { get; }
        public string PropertyId { get; }
        public bool IsSubscribed { get; }
    }
}
