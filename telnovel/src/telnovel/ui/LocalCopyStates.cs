/*
 * Enumerates local data lifecycle stages, with Unknown as the zero default.
 */
namespace telnovel.ui {
    /// <summary>
    /// 本地数据状态枚举，标记数据生命周期中的各阶段。
    /// </summary>
    public enum LocalCopyStates {
        Unknown = 0,//未知状态
        Preparing = 1,
        Processing = 2,
        UserModified = 3,
        Saved = 4,
    }
}
