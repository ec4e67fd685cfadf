using System.Text.RegularExpressions;

namespace PelriVel
{
    /// <summary>
    /// Сравнитель версий пакетов для ОС Linux.
    /// </summary>
    public class LinuxPackageComparator : IPackageVersionComparator
    {
        /// <summary>
        /// Restricts versions to characters valid in dpkg versions, which also keeps shell
        /// metacharacters and quotes out of the command below.
        /// </summary>
        private static readonly Regex VersionPattern = new Regex("^[A-Za-z0-9.+~:-]+$");

        /// <summary>
        /// Экземпляр интерфейса запуска консольных команд.
        /// </summary>
        public ITerminal Terminal { get; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="terminal">Интерфейс запуска консольных команд.</param>
        public LinuxPackageComparator(ITerminal terminal)
        {
            Terminal = terminal;
        }

        /// <summary>
        /// Должна ли быть установлена определённая версия пакета.
        /// </summary>
        /// <param name="systemPackageVersion">Версия пакета</param>
        /// <param name="newPackageVersion">Проверяемая версия пакета</param>
        /// <returns>Флаг, определяющий, должна ли быть установлена проверяемая версия</returns>
        public bool ShouldBeInstalled(string systemPackageVersion, string newPackageVersion)
        {
            // An invalid version on either side means no install, without running a command.
            if (!IsValidVersion(systemPackageVersion) || !IsValidVersion(newPackageVersion))
                return false;
            // dpkg itself reports through its exit code; echo $? puts that code on stdout, where
            // "0" means the system version is lower.
            var command = $"dpkg --compare-versions {systemPackageVersion} lt {newPackageVersion}; echo $?";
            return Terminal.Execute(command).Output == "0";
        }

        private static bool IsValidVersion(string version) =>
            version != null && VersionPattern.IsMatch(version);
    }
}
