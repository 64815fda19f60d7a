namespace GARVARO.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// A value for one printer property, addressed as PICLProperty addresses it. Values always
    /// travel as strings.
    /// </summary>
    public abstract class PICLPropertyValue
    {
        protected PICLPropertyValue()
        {
        }

        protected PICLPropertyValue(PICLProperty property, string value)
        {
            ComponentId = property.ComponentId;
            GroupId = property.GroupId;
            PropertyId = property.PropertyId;
            Value = value;
        }

        public string ComponentId { get; set; }
        public string GroupId { get; set; }
        public string PropertyId { get; set; }
        public string Value { get; set; }
    }
}
