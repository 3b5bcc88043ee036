/*
 * Selects the call, preview or both video interfaces; callAndConf and ePanelSelector both equal
 * vitBoth, 0.
 */
namespace RennoZa.Common.Enumerations
{
   public enum EnumVidInterfaceType
    {
        vitBoth = 0,
        vitCall,
        vitPreview,

        callAndConf = vitBoth,
        ePanelSelector = vitBoth,
        call = vitCall,
        preview = vitPreview
    }
}
