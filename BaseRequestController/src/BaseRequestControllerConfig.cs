using System;
using System.ComponentModel.DataAnnotations;

namespace BaseRequestController
{
    public class BaseRequestControllerConfig
    {
        /// <summary>
        /// Время в мс от последнего нажатия кнопки до расчета быстрых нажатий
        /// </summary>
        [Range(1, 10000)]
        public int RotateClickQueueTimeSpanMs { get; private set; }

        /// <summary>
        /// Количество нажатий для переключения на быструю скорость вращения
        /// </summary>
        [Range(1, 500)]
        public int ScreenFastRotationBpm { get; private set; }

        /// <summary>
        /// Скорость вращения на быстрой скорости
        /// </summary>
        [Range(1, 180)]
        public int ScreenFastRotationSpeed { get; private set; }

        /// <summary>
        /// Скорость вращения на обычной скорости
        /// </summary>
        [Range(1, 90)]
        public int ScreenSlowRotationSpeed { get; private set; }

        /// <summary>
        /// The parameter order puts slow speed before fast speed, which differs from the property
        /// order. Check callers when changing it.
        /// </summary>
        public BaseRequestControllerConfig(int rotationClickQueueTimeSpanMs, int screenFastRotationBpm, 
                int screenSlowRotationSpeed, int screenFastRotationSpeed)
        {
            RotateClickQueueTimeSpanMs = rotationClickQueueTimeSpanMs;
            ScreenFastRotationBpm = screenFastRotationBpm;
            ScreenFastRotationSpeed = screenFastRotationSpeed;
            ScreenSlowRotationSpeed = screenSlowRotationSpeed;
        }

        /// <summary>
        /// Leaves every value at 0, which is outside the declared ranges. The properties have
        /// private setters, so they have to be filled some other way before use.
        /// </summary>
        public BaseRequestControllerConfig()
        {
        }
    }
}
