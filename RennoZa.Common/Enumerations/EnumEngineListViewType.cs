/*
 * Names the display states of an engine list view, with elvtNone as the zero default.
 */
namespace RennoZa.Common.Enumerations
{
    public enum EnumEngineListViewType
    {
        elvtNone = 0,
        elvtBase,
        elvtSimple,
        elvtExtended,
        elvtMaximized,
        elvtExtending,
        elvtShrinking,
        elvtFav
    }
}
