// Temporary skeleton (build scaffolding): replaced by the real code.
// The history members that SearchView, Browser and SearchPanel call on HistoryComboBox, kept as
// empty extension methods until HistoryComboBox has them itself (its own members then win).
namespace App
{
    public static class HistoryComboBoxSkeleton
    {
        public static void uh(this bd.ed.ComboBoxBase box) { }
        public static void ResetSelection(this bd.ed.ComboBoxBase box) { }
        public static void BeginHistoryUpdate(this bd.ed.ComboBoxBase box) { }
        public static void EndHistoryUpdate(this bd.ed.ComboBoxBase box) { }
    }
}
