/*
 * Enumerates clip plane kinds, numbered from zero in declaration order.
 */
using seldetro;

namespace telnovel.ui.controls {
    /// <summary>
    /// 剪切平面类型标识枚举。
    /// </summary>
    public enum ClipplaneType {
        Horizontal = 0,
        Vertical,
        VerticalXS,
        Normal,
        FreeAdjust
    }
}
