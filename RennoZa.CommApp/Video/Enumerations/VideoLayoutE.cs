/*
 * Numbers nine layout positions from 0 to 8 as int, and the explicit values keep each number fixed
 * if members are reordered.
 */
namespace RennoZa.CommApp.Video.Enumerations
{
    #region Using Directives

    #endregion

    public enum VideoLayoutE : int
    {
        vlOrig = 0,

        vlDimTopLeft = 1,

        vlDimTopRight = 2,

        vlDimBottomLeft = 3,

        vlDimBottomRight = 4,

        vlTertBottomRight = 5,

        vlTertBottomLeft = 6,

        vlTertTopLeft = 7,

        vlTertTopRight = 8,
    }
}
