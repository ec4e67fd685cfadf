using System.Collections.Generic;

namespace PelriVel
{
	/// <summary>
	/// Отчет об обновлении пакетов. Содержит информацию о пакетах, список которых будет установлен, а также информацию о пакетах, о которых нужно сообщить серверу.
	/// </summary>
	/// <typeparam name="T">Тип структуры информации о пакете.</typeparam>
	public class PackageUpdateReport<T>
	{
		/// <summary>
		/// Получает информацию о пакетах, которые нужно установить.
		/// </summary>
		public IReadOnlyList<T> PackagesToInstall { get; }

		/// <summary>
		/// Получает информацию о версиях пакетов, о которых необходимо залогировать серверу.
		/// </summary>
		public IReadOnlyList<IPackageInfo> PackagesToLog { get; }

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="packagesToInstall">Информация о пакетах, которые нужно установить.</param>
		/// <param name="packagesToLog">Информация о версиях пакетов, о которых необходимо залогировать серверу.</param>
		public PackageUpdateReport(IReadOnlyList<T> packagesToInstall, IReadOnlyList<IPackageInfo> packagesToLog)
		{
			// The two lists are independent: packages reported to the server need not be installed
			// and vice versa, and the lists are stored as given, without copying or null checks.
			PackagesToInstall = packagesToInstall;
			PackagesToLog = packagesToLog;
		}
	}
}
