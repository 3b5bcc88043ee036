namespace RennoZa.CommApp.Video.DataTypes
{
    #region Using Directives

    #endregion

    /// <summary>
    /// Enumeration for Special Window Handles
    /// </summary>
    public enum SpecialWindowHandles
    {
        // From VS ShellWindows.h and http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/setwindowpos.asp
        // ReSharper disable InconsistentNaming
#pragma warning disable 1591
        HWND_TOP = 0,
        HWND_BOTTOM = 1,
        /// <summary>
        /// Negative values are pseudo-handles. They must be cast to IntPtr as signed, so that -1 is
        /// not zero-extended.
        /// </summary>
        HWND_TOPMOST = -1,
        HWND_NOTOPMOST = -2,
#pragma warning restore 1591
        // ReSharper restore InconsistentNaming
    }

}
