// Stand-ins for the maker's helper library types that have no work of their own: the data
// collection log kinds, and the WPF orientation enum (WPF is not referenced here).
namespace JiangXiaTech.Model
{
    /// <summary>The kinds of usage-log entries the window reports; the library only passes them on.</summary>
    public enum DataCollectionLogContentTypeEnum
    {
    }
}

namespace System.Windows.Controls
{
    public enum Orientation
    {
        Vertical,
    }
}
