namespace pelteNo
{
    /// <summary>
    /// What the tray icon's click does: the action its tooltip names for the current state.
    /// </summary>
    public interface ISystemTrayAppStatus
    {
        void OnSystemTrayClick();
    }
}
