namespace PelriVel
{
    /// <summary>
    /// Сравнитель версий пакетов для ОС Windows.
    /// </summary>
    public class WindowsPackageComparator : IPackageVersionComparator
    {
        /// <summary>
        /// Должна ли быть установлена определённая версия пакета.
        /// </summary>
        /// <param name="systemPackageVersion">Версия пакета</param>
        /// <param name="newPackageVersion">Проверяемая версия пакета</param>
        /// <returns>Флаг, определяющий, должна ли быть установлена проверяемая версия</returns>
        public bool ShouldBeInstalled(string systemPackageVersion, string newPackageVersion) =>
            System.Version.TryParse(systemPackageVersion, out var systemVersion)
            && System.Version.TryParse(newPackageVersion, out var newVersion)
                ? systemVersion < newVersion
                : string.CompareOrdinal(systemPackageVersion, newPackageVersion) < 0;
    }
}
