using System;
using System.Collections.Generic;

namespace PelriVel
{
    /// <summary>
    /// Высчитывает примерное время установки пакетов
    /// </summary>
    public interface IInstallTimeCalculator
    {
        /// <summary>
        /// Высчитывает время установки
        /// </summary>
        /// <returns>The expected install time.</returns>
        /// <param name="packageNames">пакеты</param>
        TimeSpan GetExpectedInstallTime(IEnumerable<string> packageNames);
    }
}
