/*
 * Installs packages by running an external updater command in a terminal, and decides which
 * offered packages need installing. Installs are serialized by an async lock. Before the command
 * runs it is written to a flag file, which is deleted once the command ends, so a flag left by an
 * interrupted run lets RecoverInstallation rerun the same command. A waiting screen plays during
 * installation and a success or error screen afterwards. After a successful Install, CRM-related
 * paths trigger a service restart, and the website package also clears tokens and recreates the
 * decrypt engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelriVel;
using PelriVel.Webpage;
using Nito.AsyncEx;

namespace DorreNex
{
    public class PackageInstaller : IPackageInstaller, IInstallTimeCalculator
    {
        private readonly AsyncLock _asyncLock;
        private readonly IWebpageTokenProvider _authProvider;
        private readonly IDecryptEngine _decryptEngine;

        /// <summary>
        /// A relative file name, so the flag lives in the process's current working directory.
        /// </summary>
        public const string FlagFilename = "package-installer-flag";
        public ITerminal Terminal { get; }
        public IMediaPlayer MediaPlayer { get; }
        public IPackageManager PackageManager { get; }

        public IInstallTimeCalculator InstallTimeCalculator { get; }
        public IPackageVersionComparator PackageVersionComparator { get; }
        public bool IsInstallationRunning { get; private set; }

        public PackageInstaller(IPackageVersionComparator packageVersionComparator, IInstallTimeCalculator installTimeCalculator,
            IPackageManager packageManager, IWebpageTokenProvider authProvider, IDecryptEngine decryptEngine, IMediaPlayer mediaPlayer,
            ITerminal terminal)
        {
            PackageVersionComparator = packageVersionComparator;
            InstallTimeCalculator = installTimeCalculator;
            PackageManager = packageManager;
            MediaPlayer = mediaPlayer;
            Terminal = terminal;
            _authProvider = authProvider;
            _decryptEngine = decryptEngine;
            _asyncLock = new AsyncLock();
        }

        /// <summary>
        /// An existing flag is never overwritten, so the first unfinished command stays recorded.
        /// </summary>
        private static void CreateFlag(string command)
        {
            if (!IsFlagExists())
            {
                Utilities.Save(FlagFilename, command);
            }
        }

        private static bool IsFlagExists()
        {
            return File.Exists(FlagFilename);
        }

        private static void RemoveFlag()
        {
            if (IsFlagExists())
            {
                File.Delete(FlagFilename);
            }
        }

        public void RecoverInstallation()
        {
            // IsInstallationRunning stops the flagged command from being rerun while this process
            // is already installing.
            if (IsFlagExists() && !IsInstallationRunning)
            {
                Logger.Info("Recover interrupted software intsallation");
                var command = File.ReadAllText(FlagFilename);
                // Started without awaiting, so the caller returns at once; the post-install
                // actions of Install do not run for a recovered command.
                Task.Run(() => InnerInstall(command));
            }
        }

        public async Task<PackageInstallResult> Install(IEnumerable<string> packagePaths)
        {
            var pathList = packagePaths.ToList();
            // Each path is escaped and wrapped in double quotes, e.g. /tmp/a b.deb becomes "/tmp/a
            // b.deb", and several paths are joined with single spaces.
            var packagesArgument = string.Join(" ", pathList.Select(p => $"\"{EscapeArgument(p)}\""));
            var command = $"/usr/share/welneren/updater/net-updater -i {packagesArgument}";
            var installResult = await InnerInstall(command).ConfigureAwait(false);
            if (installResult == PackageInstallResult.Ok)
            {
                // Post-install actions run only on Ok; a failed install triggers no restart and no
                // token or engine reset.
                PostInstallCustomActions(pathList);
            }

            return installResult;
        }

        private static string EscapeArgument(string value)
        {
            // Puts a backslash before each backslash, double quote, dollar sign and backtick.
            // Backslashes are handled first so that the ones added later are not doubled again,
            // e.g. a$b becomes a\$b; null gives null.
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("$", "\\$").Replace("`", "\\`");
        }

        private void PostInstallCustomActions(List<string> packagePaths)
        {
            RestartCrmIfNeeded(packagePaths);
            // Matched by substring, so any path containing the website package name qualifies.
            if (packagePaths.Any(path => path.Contains("welneren-crm-website")))
            {
                _authProvider.ClearTokens();
                _decryptEngine.RecreateEngine();
            }
        }

        private async Task RestartCrmIfNeeded(List<string> packagePaths)
        {
            // Also matches "welneren-crm-website" paths, since this is a substring check.
            if (packagePaths.Any(path => path.Contains("welneren-crm")))
            {
                await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                Terminal.Execute("systemctl restart welneren-crm");
            }
        }

        private async Task<PackageInstallResult> InnerInstall(string command)
        {
            var installationResult = PackageInstallResult.UnknownError;
            try
            {
                Logger.Debug($"Install: {command}");
                // The lock makes concurrent Install and recovery calls run one after another, and
                // the running flag is set only once the lock is held.
                using (await _asyncLock.LockAsync().ConfigureAwait(false))
                {
                    MediaPlayer.PlayServiceMedia(CoreServiceMediaType.WaitingScreen, WaitMediaKind.Update);
                    IsInstallationRunning = true;

                    // The flag is written before the command starts, so a crash during the script
                    // leaves it behind for recovery.
                    CreateFlag(command);
                    var scriptResult = await Terminal.ExecuteAsync(command).ConfigureAwait(false);
                    // The updater's exit code is cast straight to the result enum, so its values
                    // must match the enum members.
                    installationResult = (PackageInstallResult)scriptResult.ExitCode;

                    if (installationResult != PackageInstallResult.Ok)
                    {
                        Logger.Warn($"Installation script output: {scriptResult.Output}");
                    }
                    
                    return installationResult;
                }
            }
            finally
            {
                // Result media plays even on exceptions, then with the UnknownError default.
                PlayInstallationResultMedia(installationResult);

                // Провайдер обнаруживает обновление и начинает закачивание файлов обновления в бесконечном цикле.
                // Чтобы этого не происходило, флаг удаляется только после запуска скрипта.
                // При этом вызывается скрипт, который сама же проверяет первым делом, запущено ли обновление сейчас,
                // и если запущено, уходит в отказ без какого либо действия. Поэтому всё безопасно.
                IsInstallationRunning = false;
                RemoveFlag();
            }
        }

        /// <summary>
        /// Any result other than Ok, including UnknownError after an exception, shows the error
        /// screen.
        /// </summary>
        private void PlayInstallationResultMedia(PackageInstallResult result)
        {
            if (result == PackageInstallResult.Ok)
            {
                MediaPlayer.PlayServiceMedia(CoreServiceMediaType.Success, SuccessMediaKind.UpdateApp);
            }
            else
            {
                MediaPlayer.PlayServiceMedia(CoreServiceMediaType.UnknownError, ErrorMediaKind.UpdateApp);
            }
        }

        /// <summary>
        /// Filters the offered packages against one snapshot of installed packages, taken once per
        /// call.
        /// </summary>
        public List<IPackageInfo> ShouldBeInstalled(IEnumerable<IPackageInfo> packages)
        {
            var installedPackages = PackageManager.GetInstalledPackages(false).ToList();
            return packages.Where(p => ShouldBeInstalled(installedPackages, p)).ToList();
        }

        private bool ShouldBeInstalled(IEnumerable<IPackageInfo> installedPackages, IPackageInfo newPackage)
        {
            // по умолчанию принудительная установка не выполняется, но если это запрошено - выполняем её
            if (newPackage is IForcedFlag forcedFlag)
            {
                if (forcedFlag.IsForced)
                {
                    return true;
                }
            }

            // Matching is by exact name, and only the first installed package with that name is
            // compared.
            var installedPackage = installedPackages.FirstOrDefault(p => p.Name == newPackage.Name);

            // если установленного пакета нету в системе, его надо установить
            if (installedPackage == null)
            {
                return true;
            }

            // если пакет уже установлен, то надо проверить корректность новой версии
            return PackageVersionComparator.ShouldBeInstalled(installedPackage.Version, newPackage.Version);
        }

        public TimeSpan GetExpectedInstallTime(IEnumerable<string> packageNames)
        {
            return InstallTimeCalculator.GetExpectedInstallTime(packageNames);
        }

        /// <summary>
        /// Splits the offered packages into those to install and, for the rest, their installed
        /// counterparts; the second list holds the installed package info, not the offered one.
        /// </summary>
        public PackageUpdateReport<T> AnalyzePackagesToUpdate<T>(IEnumerable<T> packages) where T : IPackageInfo
        {
            if (packages == null)
            {
                throw new ArgumentNullException(nameof(packages));
            }

            var installedPackages = PackageManager.GetInstalledPackages(false).ToList();

            var installingPackages = packages.Where(p => ShouldBeInstalled(installedPackages, p)).ToList();
            
            var notUpdatedPackages = new List<IPackageInfo>();
            // The packages sequence is enumerated here a second time, after the filter above.
            foreach (var package in packages)
            {
                if (installingPackages.Contains(package))
                {
                    continue;
                }

                var installedPackage = installedPackages.Find(p => p.Name == package.Name);
                if (installedPackage != null)
                {
                    notUpdatedPackages.Add(installedPackage);
                }
            }

            var result = new PackageUpdateReport<T>(installingPackages, notUpdatedPackages);
            return result;
        }
    }
}
