/*
 * Declares a two-way conversion between master-list items and target-list items.
 */
namespace seldetro {
    /// <summary>
    /// 列表项转换接口，定义主列表与目标列表之间的转换规则。
    /// </summary>
    public interface IListItemConverter {
        object Convert(object masterListItem);
        object ConvertBack(object targetListItem);
    }
}
