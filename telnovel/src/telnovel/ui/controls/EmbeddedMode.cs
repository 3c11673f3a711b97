namespace telnovel.ui.controls {
    /// <summary>
    /// 控件内嵌模式。
    /// </summary>
    public enum EmbeddedMode {
        /// <summary>
        /// Zero, so an unset mode means MainUI; NewScenario is 1.
        /// </summary>
        MainUI = 0,
        NewScenario
    }
}
