namespace telnovel.ui.controls {
    /// <summary>
    /// 渲染模式枚举：Normal=普通渲染，Pick=拾取模式
    /// </summary>
    public enum RenderMode { Normal = 0, Pick }
}
