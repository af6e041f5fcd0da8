namespace CPTester
{
    /// <summary>
    /// My Project
    /// </summary>
    public static class My
    {
        /// <summary>
        /// Audio
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Audio Audio = new global::Microsoft.VisualBasic.Devices.Audio();

        /// <summary>
        /// Clock
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Clock Clock = new global::Microsoft.VisualBasic.Devices.Clock();

        /// <summary>
        /// Computer
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Computer Computer = new global::Microsoft.VisualBasic.Devices.Computer();

        /// <summary>
        /// ComputerInfo
        /// </summary>
        public static Microsoft.VisualBasic.Devices.ComputerInfo ComputerInfo = new global::Microsoft.VisualBasic.Devices.ComputerInfo();

        /// <summary>
        /// Keyboard
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Keyboard Keyboard = new global::Microsoft.VisualBasic.Devices.Keyboard();

        /// <summary>
        /// Mouse
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Mouse Mouse = new global::Microsoft.VisualBasic.Devices.Mouse();

        /// <summary>
        /// Network
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Network Network = new global::Microsoft.VisualBasic.Devices.Network();

        /// <summary>
        /// Ports
        /// </summary>
        public static Microsoft.VisualBasic.Devices.Ports Ports = new global::Microsoft.VisualBasic.Devices.Ports();

        /// <summary>
        /// ServerComputer
        /// </summary>
        public static Microsoft.VisualBasic.Devices.ServerComputer ServerComputer = new global::Microsoft.VisualBasic.Devices.ServerComputer();
    }
}
