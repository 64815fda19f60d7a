using System.Text.Json.Serialization;

namespace GARVARO.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// One property value as the printer reports it: in answer to a get, in the boot properties,
    /// or as a change notice.
    /// </summary>
    public class PropertyGetResponse : PICLPropertyValue
    {
        public PropertyGetResponse()
        {
        }

        public PropertyGetResponse(PICLProperty property, string value) : base(property, value)
        {
        }

        /// <summary>
        /// Identifies the property across components and groups, which reuse property ids.
        /// </summary>
        [JsonIgnore]
        public string GUID => $"{ComponentId}/{GroupId}/{PropertyId}";

        /// <summary>
        /// True when this value belongs to the property; a property with no id stands for its
        /// whole group.
        /// </summary>
        public bool EqualTo(PICLProperty property)
        {
            return ComponentId == property.ComponentId && GroupId == property.GroupId
                && (property.PropertyId == null || PropertyId == property.PropertyId);
        }

        public string GetPropertyGroupId() => GroupId ?? string.Empty;
    }
}
