namespace GARVARO.MonitoringEngine.Protocol.PICL
{
    /// <summary>
    /// Asks the printer to give one property a new value.
    /// </summary>
    public class PropertySetRequest : PICLPropertyValue
    {
        public PropertySetRequest()
        {
        }

        public PropertySetRequest(PICLProperty property, string value) : base(property, value)
        {
        }
    }
}
