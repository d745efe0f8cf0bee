namespace GameItemTracker
{
    public enum ToastType
    {
        Success
    }
}
