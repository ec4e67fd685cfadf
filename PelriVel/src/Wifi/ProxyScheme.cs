namespace PelriVel.Wifi
{
    /// <summary>
    /// Proxy schemes, serialized in uppercase as "HTTP" and "HTTPS".
    /// </summary>
    public enum ProxyScheme
    {
        [System.Runtime.Serialization.EnumMember(Value = "HTTP")] Http,
        [System.Runtime.Serialization.EnumMember(Value = "HTTPS")] Https,
    }
}
