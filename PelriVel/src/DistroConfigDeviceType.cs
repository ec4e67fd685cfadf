namespace PelriVel
{
    /// <summary>
    /// Тип контроллера CRM
    /// </summary>
    public enum DistroConfigDeviceType
    {
        /// <summary>
        /// Lower-case names, so any string mapping of these members is case-sensitive.
        /// </summary>
        solo,
        wall
    }
}
