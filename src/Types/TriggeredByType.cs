namespace Types
{
    // Where a store/purchase flow was opened from (analytics' TriggeredByData).
    public enum TriggeredByType
    {
        Store,
        PromotionalPopup,
        Settings,
        FriendsScreen
    }
}
