namespace Thorlabs.Device.Plugin.Common
{
    /// <summary>
    /// 状态
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Here On = 0 and Off = 1, the reverse of Light below.
        /// </summary>
        On,
        Off
    }

    /// <summary>
    /// 运行模式
    /// </summary>
    public enum OperationMode
    {
        OpenLoop,   //开环模式
        ClosedLoop  //闭环模式
    }

    /// <summary>
    /// 控制模式
    /// </summary>
    public enum ControMode
    {
        /// <summary>
        /// Starts at 1, so 0 is not a named member.
        /// </summary>
        Internal = 1,
        External = 2
    }

    /// <summary>
    /// 光开关
    /// </summary>
    public enum Light
    {
        /// <summary>
        /// Light through Seq are cast to int and sent to the device; member order sets those
        /// values.
        /// </summary>
        Off,
        On
    }

    /// <summary>
    /// 快门控制
    /// </summary>
    public enum Shutter
    {
        Close,
        Open
    }

    /// <summary>
    /// DARK模式
    /// </summary>
    public enum DarkControl
    {
        disable,
        enable
    }

    /// <summary>
    /// 故障指示灯
    /// </summary>
    public enum Led
    {
        disable,
        enable
    }

    /// <summary>
    /// 循环控制
    /// </summary>
    public enum Seq
    {
        stop,
        running
    }

    /// <summary>
    /// 序列模式; saved as its number in the settings file.
    /// </summary>
    public enum SeqMode
    {
        Single,
        Cycle
    }
}
