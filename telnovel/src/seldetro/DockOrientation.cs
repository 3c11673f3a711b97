namespace seldetro {
    /// <summary>
    /// 用于窗格组件的停靠方向。
    /// </summary>
    public enum DockOrientation {

        /// <summary>
        /// Zero, so an unset DockOrientation field defaults to Horizontal.
        /// </summary>
        Horizontal = 0,//水平方向停靠
        Vertical = 1,//垂直方向停靠
    }
}
