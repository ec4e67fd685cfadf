namespace PelriVel
{
    /*
     * Класс, хранящий информацию о состоянии интерфейса.
     * Содержит порядковый номер интерфейса и состояние интерфейса.
     */
    public class InterfaceInfo
    {
        /// <summary>
        /// Порядковый номер интерфейса.
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Состояние интерфейса.
        /// </summary>
        public InterfaceState State { get; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="index">Порядковый номер интерфейса</param>
        /// <param name="state">Состояние интерфейса</param>
        public InterfaceInfo(int index, InterfaceState state)
        {
            // Both values are fixed at construction; the object is immutable afterwards.
            Index = index;
            State = state;
        }
    }
}
