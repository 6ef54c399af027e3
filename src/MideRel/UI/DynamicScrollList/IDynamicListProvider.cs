namespace MideRel.UI.DynamicScrollList
{
    // Supplies a dynamic scroll list with its rows: how many, their size, and each row made on demand and given back.
    public interface IDynamicListProvider<T> where T : IDynamicListItem
    {
        int Count { get; }

        float ItemHeight { get; }

        float ItemWidth { get; }

        T CreateItem(int index);

        void DisposeItem(T item);
    }
}
