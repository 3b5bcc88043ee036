/*
 * Numbers five layout choices from 0 to 4, and the explicit values keep each number fixed.
 */
namespace RennoZa.CommApp.Video.Enumerations
{
    #region Using Directives

    #endregion

    public enum VideoLayoutConfE : int
    {
        vleOverlay = 0,

        vleDivideTwo = 1,

        vleDivideThree = 2,

        vleDivideSmartThree = 3,

        vleDivideFour = 4
    }
}
